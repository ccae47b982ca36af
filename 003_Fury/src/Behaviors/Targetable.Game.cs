using System;
using UnityEngine;
using Fury.Database;
using Fury.General;
using Fury.Controllers;

namespace Fury.Behaviors
{
	public abstract partial class Targetable : MonoBehaviour, IEntity
	{
		/// <summary>
		/// Checks the game object for a second targetable component, which is destroyed immediately.
		/// </summary>
		internal void CheckUnique()
		{
			// Runs in the editor only; the first component is kept and any extras removed.
			if (!Application.isPlaying)
			{
				var targetables = gameObject.GetComponents<Targetable>();
				for(int i = 1; i < targetables.Length; i++)
				{
					DestroyImmediate(targetables[i]);
					Debug.LogWarning("Cannot support more than one Unit or Deposit on a GameObject.");
				}
			}
		}
		/// <summary>
		/// Checks the collider for any errors where the picking collider is set as a trigger, does not match the target, or is omitted
		/// entirely.
		/// </summary>
		/// <remarks>
		/// This check is performed in the editor and at runtime. This makes it easier to make
		/// targetable instances at runtime but should be disabled for maximum efficiency.
		/// </remarks>
		internal void CheckCollider(float radius, float height)
		{
			// Picking needs a non-trigger capsule; any other collider type is replaced.
			var col = GetComponent<Collider>() as CapsuleCollider;
			if (col == null)
			{
				DestroyImmediate(GetComponent<Collider>());
				col = gameObject.AddComponent<CapsuleCollider>();
			}

			if (col.isTrigger)
			{
				col.isTrigger = false;
			}

			// Fields are written only when off by more than the tolerance, so assets are not
			// dirtied every frame.
			var epsilon = 0.01f;
			if (Math.Abs(col.height - height) > epsilon)
			{
				col.height = height;
			}
			if (Math.Abs(col.radius - radius) > epsilon)
			{
				col.radius = radius;
			}
			// The centre sits at half height so the capsule rises from the pivot; direction 1 is
			// the Y axis.
			if(Vector3.Distance(col.center, new Vector3(0, height / 2, 0)) > epsilon)
			{
				col.center = new Vector3(0, height / 2, 0);
			}
			if (col.direction != 1)
			{
				col.direction = 1;
			}
		}
		internal void CheckClamp()
		{
			if (Application.isPlaying)
				return;

			if (IsClampedToSurface)
			{
				// Casts down from far above and snaps to the nearest hit on a static object,
				// ignoring dynamic ones.
				var ray = new Ray(transform.position + Vector3.up * 10000.0f, Vector3.down);

				Vector3? closestHit = null;
				var closestDistance = float.MaxValue;
				var hits = Physics.RaycastAll(ray);
				for (int j = 0; j < hits.Length; j++)
				{
					var hit = hits[j];
					if (hit.distance < closestDistance && hit.collider.gameObject.isStatic)
					{
						closestHit = hit.point;
						closestDistance = hit.distance;
					}
				}

				if (closestHit != null)
				{
					var diff = Vector3.Distance(transform.position, closestHit.Value);
					if (diff > 0.01f)
					{
						transform.position = closestHit.Value;
					}
				}
			}
		}

		public void CreateTokenStack(Token token, byte[] state)
		{
			if (token == null)
				return;

			// Each new stack takes the next ID from the manager's shared counter.
			Manager.Instance.CreateStack(Manager.Instance.NewBodyID++, this, token, state, Manager.Empty);
		}
		public void RemoveTokenStack(Stack stack)
		{
			if (stack == null)
				return;

			Manager.Instance.RemoveStack(this, stack.Identifier, Manager.Empty);
		}
		public void ModifyTokenStackState(Stack stack, byte index, byte val)
		{
			if (stack == null)
				return;

			Manager.Instance.ModifyStackState(this, stack.Identifier, index, val, Manager.Empty);
		}
		public void SetTag(byte[] tag)
		{
			Manager.Instance.SetTag(Identifier, tag, Manager.Empty);
		}

		/// <summary>
		/// Equality is by reference; the hash uses Identifier, so it must not change while stored
		/// in a hash set.
		/// </summary>
		public override bool Equals(object o)
		{
			return object.ReferenceEquals(this, o);
		}
		public override int GetHashCode()
		{
			return Identifier;
		}
		public static bool operator ==(Targetable a, Targetable b)
		{
			return object.ReferenceEquals(a, b);
		}
		public static bool operator !=(Targetable a, Targetable b)
		{
			return !object.ReferenceEquals(a, b);
		}
		public static implicit operator int (Targetable tar)
		{
			// Null maps to int.MinValue so it cannot match a real identifier.
			if (tar == null)
				return int.MinValue;
			return tar.Identifier;
		}
	}
}
