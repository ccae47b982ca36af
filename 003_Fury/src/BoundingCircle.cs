using System;
using Fury.General;
using UnityEngine;

namespace Fury
{
	/// <summary>
	/// Represents a bounding circle in 2D plan.
	/// <para>
	/// The plan refers to the world's X and Z coordinates.
	/// </para>
	/// </summary>
	[Serializable]
	internal class BoundingCircle
	{
		/// <summary>
		/// BoundingSphere position, with X as World X and Y as World Z.
		/// </summary>
		public Vector2 Position;

		public float Radius;

		[NonSerialized]
		public object Tag;

		public BoundingCircle(Vector2 position, float radius, object tag)
		{
			Position = position;
			Tag = tag;
			Radius = radius;
		}

		/// <summary>
		/// Sweeps a circle along a movement vector against the line segment between two points.
		/// </summary>
		/// <param name="start">Start position of the circle's center.</param>
		/// <param name="delta">Movement of the circle.</param>
		/// <param name="radius">Radius of the circle.</param>
		/// <param name="f0">First end point of the segment.</param>
		/// <param name="f1">Second end point of the segment.</param>
		/// <param name="x">Intersection point, if any.</param>
		/// <param name="t">Fraction of the movement at the first contact.</param>
		/// <returns>True if the circle touches the segment during the movement.</returns>
		public static bool SweepSphere(Vector2 start, Vector2 delta, float radius, Vector2 f0, Vector2 f1, out Vector2 x, out float t)
		{
			// Dividing everything by the radius turns the moving circle into a unit circle, so
			// each contact test becomes touching at a distance of 1.
			float iRad = 1f / radius;
			var v0 = f0 * iRad;
			var v1 = f1 * iRad;
			var pos = start * iRad;
			var vel = delta * iRad;

			float velsqrmag = vel.sqrMagnitude;

			bool intersected = false;

			x = Vector2.zero;
			t = 1f;

			// First endpoint: solves |pos + vel*t - v0|^2 = 1 for the earliest time.
			float a = velsqrmag;
			float b = 2f * Vector2.Dot(vel, pos - v0); 
			float c = (v0 - pos).sqrMagnitude - 1f;

			if (GetLowestPositiveRoot(a, b, c, ref t))
			{
				intersected = true;
				x = f0;
			}

			b = 2f * Vector2.Dot(vel, pos - v1);
			c = (v1 - pos).sqrMagnitude - 1f;

			if (GetLowestPositiveRoot(a, b, c, ref t))
			{
				intersected = true;
				x = f1;
			}

			var el = v0 - v1;
			var epp = v1 - pos;

			var edgeSqr = el.sqrMagnitude;
			var edgeDotVelocity = Vector2.Dot(el, vel);
			var edgeDotPos = Vector2.Dot(el, epp);

			// Edge test: finds the time when the distance to the infinite line is 1, then keeps
			// the hit only if its projection f falls within 0 to 1.
			a = edgeSqr * -velsqrmag + edgeDotVelocity * edgeDotVelocity;
			b = edgeSqr * (2f * Vector2.Dot(vel, epp)) - 2f * edgeDotVelocity * edgeDotPos;
			c = edgeSqr * (1f - epp.sqrMagnitude) + edgeDotPos * edgeDotPos;

			if (GetLowestPositiveRoot(a, b, c, ref t))
			{
				float f = (edgeDotVelocity * t - edgeDotPos) / edgeSqr;
				if (f >= 0.0 && f <= 1.0)
				{
					intersected = true;
					// Scales back to world units. The endpoint hits store f0 and f1, which are
					// already in world units.
					x = (v1 + f * el) * radius;
				}
			}

			return intersected;
		}
		
		/// <summary>
		/// Sweeps a circle from start to end against a single point. Returns false when the point
		/// already lies inside the starting circle.
		/// </summary>
		public static bool SweepSphere(Vector2 start, Vector2 end, float radius, Vector2 point, out float t)
		{
			var diff = point - start;
			var motion = start - end;
			var a = Vector2.Dot(motion, motion);
			var halfB = Vector2.Dot(motion, diff);
			var c = Vector2.Dot(diff, diff) - radius * radius;

			t = 1f;
			
			if (Vector2.Dot(diff, diff) > radius * radius)
			{
				if (GetLowestPositiveRoot(a, 2f * halfB, c, ref t))
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Sweeps a circle given a collision list.
		/// </summary>
		/// <param name="start">Start position of the circle's center.</param>
		/// <param name="end">End position of the circle's center.</param>
		/// <param name="radius">Radius of the circle.</param>
		/// <param name="circles">Circles to collide with.</param>
		/// <returns>The position where the circle stops.</returns>
		public static Vector2 SweepSphere(Vector2 start, Vector2 end, float radius, System.Collections.Generic.IEnumerable<BoundingCircle> circles)
		{
			var delta = end - start;
			float time = 1;

			foreach (var ring in circles)
			{
				var point = ring.Position;

				var diff = point - start;
				// The obstacles do not move, so the relative motion is just -delta.
				var motion = Vector2.zero - delta;

				// Two circles touch when their centres are radius plus ring.Radius apart.
				var touchDistance = radius + ring.Radius;
				
				var a = Vector2.Dot(motion, motion);
				var b = 2f * Vector2.Dot(motion, diff);
				var c = Vector2.Dot(diff, diff) - touchDistance * touchDistance;

				if (Vector2.Dot(diff, diff) <= touchDistance * touchDistance)
				{
					continue;
				}

				var disc = b * b - 4f * a * c;

				if (disc < 0)
				{
					continue;
				}

				var sqrtd = (float)Math.Sqrt(disc);
				var isqrt = 1f / (2f * a);

				var t1 = (-b + sqrtd) * isqrt;
				var t2 = (-b - sqrtd) * isqrt;

				if (t1 > t2)
				{
					var t = t1;
					t1 = t2;
					t2 = t;
				}

				// The earlier root is the first contact. Both roots below 0 mean the circle moves
				// away, so it does not stop.
				if (t1 >= 0 && t1 < time) time = t1;
			}

			return start + delta * time;
		}

		/// <summary>
		/// Keeps t only when a root in (0, t) is earlier than the current t. Lower roots are
		/// preferred.
		/// </summary>
		private static bool GetLowestPositiveRoot(float a, float b, float c, ref float t)
		{
			float disc = b * b - 4f * a * c;
			if (disc < 0f)
			{
				return false;
			}
			float sqrt = (float)Math.Sqrt(disc);
			float i = (-b - sqrt) / (2f * a);
			float j = (-b + sqrt) / (2f * a);
			if (i > j)
			{
				float temp = j;
				j = i;
				i = temp;
			}
			if (i > 0f && i < t)
			{
				t = i;
				return true;
			}
			if (j > 0f && j < t)
			{
				t = j;
				return true;
			}
			return false;
		}
	}
}
