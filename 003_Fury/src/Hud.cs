/*
 * Tracks per-frame mouse input for a game HUD and turns it into selections, a focus point and
 * ability targeting. Update must run once a frame. It moves Position, then derives Shift, the drag
 * SelectionBox, the click trigger and the right-button edge from it. Callers read TriggerLMB or
 * TriggerRMB and clear them with the Consume methods, and finished drags go to OnDragComplete. The
 * focus and selection queries raycast from Camera.main, and QueueAbility stores an ability and its
 * eligible casters for QueueGetCaster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fury.Behaviors;
using Fury.General;

namespace Fury
{
	public static class Hud
	{
		/// <summary>
		/// Cursor position in screen pixels, taken from the mouse, or moved by scaled mouse deltas
		/// and clamped to the screen while the cursor is locked.
		/// </summary>
		public static Vector2 Position { get; private set; }
		/// <summary>
		/// Multiplier on raw mouse axis values while the cursor is locked; the static constructor
		/// sets it to 40.
		/// </summary>
		public static float SensitivityMouse { get; set; }
		/// <summary>
		/// Gets whether the Shift key is held down.
		/// </summary>
		public static bool Shift { get; private set; }

		/// <summary>
		/// Gets the current selection box.
		/// </summary>
		public static Rect? SelectionBox { get; private set; }
		/// <summary>
		/// Raised when the left button is released after a drag, with the final selection
		/// rectangle.
		/// </summary>
		public static event Fury.General.Action<Rect> OnDragComplete;

		/// <summary>
		/// Gets the 'look at' point, returns Vector3.zero if not available.
		/// </summary>
		public static Vector3 FocusPoint { get; private set; }
		/// <summary>
		/// Gets the 'target' under focus at the moment, returns null if not available.
		/// </summary>
		public static Targetable FocusTarget { get; private set; }

		/// <summary>
		/// True only for the Update frame in which the left button was released without a drag;
		/// every Update resets it first.
		/// </summary>
		public static bool TriggerLMB { get; private set; }
		/// <summary>
		/// True in the frame the right button goes down after being up the frame before; ConsumeRMB
		/// clears it until the next Update.
		/// </summary>
		public static bool TriggerRMB { get; private set; }
		public static void ConsumeLMB()
		{
			TriggerLMB = false;
		}
		public static void ConsumeRMB()
		{
			TriggerRMB = false;
		}

		/// <summary>
		/// Layers skipped by the ground ray in CalculateFocus, so FocusPoint lands behind units
		/// instead of on them.
		/// </summary>
		public static LayerMask UnitMask { get; set; }
		/// <summary>
		/// Reused by each CalculateUnitsInRect call to hold the four side planes of the selection
		/// volume.
		/// </summary>
		static Plane[] PlaneBuffer = new Plane[4];

		/// <summary>
		/// Moves the camera back along its view direction without turning it, so pos lies on the
		/// view centre; looking straight down, pos (5,0,5) with distance 10 puts the camera at
		/// (5,10,5).
		/// </summary>
		public static void PanCameraTo(Vector3 pos, float distance = 10.0f)
		{
			var t = Camera.main.transform;
			var viewDir = -t.forward;
			var prospectivePos = (viewDir * distance) + pos;
			t.position = prospectivePos;
		}
		/// <summary>
		/// Right is made horizontal and forward is rebuilt from it, so panning never changes camera
		/// height, whatever the pitch.
		/// </summary>
		public static void PanCamera(float dForward, float dRight)
		{
			var t = Camera.main.transform;
			var right = Vector3.Cross(Vector3.up, t.forward).normalized;
			var forward = Vector3.Cross(right, Vector3.up);
			var prospectivePos = t.position + (right * dRight + forward * dForward);
			t.position = prospectivePos;
		}
		/// <summary>
		/// FocusPoint comes from a ray that skips units and Ignore Raycast, falling back to the y =
		/// 0 plane. FocusTarget comes from a second, unmasked ray, so units can be hit.
		/// </summary>
		public static void CalculateFocus(Ray ray)
		{
			FocusTarget = null;
			FocusPoint = Vector3.zero;

			RaycastHit hit;
			// Mask value 4 is layer 2, Unity's built-in Ignore Raycast layer.
			int ignoreRaycastMask = 4;
			if (Physics.Raycast(ray, out hit, float.MaxValue, ~(UnitMask | ignoreRaycastMask)))
			{
				FocusPoint = hit.point;
			}
			else
			{
				var plane = new Plane(Vector3.up, 0);
				float projection;
				// False when the ray is parallel to the plane or points away from it, which leaves
				// FocusPoint at Vector3.zero.
				if (plane.Raycast(ray, out projection))
				{
					FocusPoint = ray.origin + (ray.direction * projection);
				}
			}

			if (Physics.Raycast(ray, out hit))
			{
				var obj = hit.collider.gameObject;
				if (obj != null)
				{
					// Sometimes the deposit is on a child below the collider, try our luck with the parent.
					FocusTarget = obj.GetComponent<Targetable>();
					if (FocusTarget == null)
					{
						var body = obj.transform.parent;
						if (body != null)
							FocusTarget = body.gameObject.GetComponent<Targetable>();
					}
				}
			}
		}
		public static void CalculateUnitsInRect(Rect r, IList<Unit> buffer)
		{
			if (buffer == null)
				return;

			buffer.Clear();
			// A rect under 3 pixels on either side counts as a click. One ray goes through its
			// centre and adds at most one Unit, found on the hit object or its parent.
			if (r.width < 3 || r.height < 3)
			{
				var middle = Camera.main.ScreenPointToRay(new Vector3((r.xMin + r.xMax) * 0.5f, (r.yMin + r.yMax) * 0.5f));

				RaycastHit hit;
				if (Physics.Raycast(middle, out hit))
				{
					var otherTarget = hit.transform.gameObject.GetComponent<Unit>();
					if (hit.transform.parent != null && otherTarget == null)
					{
						otherTarget = hit.transform.parent.gameObject.GetComponent<Unit>();
					}

					if (otherTarget != null)
					{
						buffer.Add(otherTarget);
						return;
					}
				}
			}
			else
			{
				var cam = Camera.main;

				var nearBottomLeft = cam.ScreenToWorldPoint(new Vector3(r.xMin, r.yMin, cam.nearClipPlane));
				var nearTopLeft = cam.ScreenToWorldPoint(new Vector3(r.xMin, r.yMax, cam.nearClipPlane));
				var nearBottomRight = cam.ScreenToWorldPoint(new Vector3(r.xMax, r.yMin, cam.nearClipPlane));
				var nearTopRight = cam.ScreenToWorldPoint(new Vector3(r.xMax, r.yMax, cam.nearClipPlane));

				var farBottomLeft = cam.ScreenToWorldPoint(new Vector3(r.xMin, r.yMin, cam.farClipPlane));
				var farTopRight = cam.ScreenToWorldPoint(new Vector3(r.xMax, r.yMax, cam.farClipPlane));

				// Each plane passes through two near corners and one far corner of one side. Only
				// the four sides are built, so depth is not limited.
				PlaneBuffer[0] = new Plane(nearBottomLeft, farBottomLeft, nearBottomRight);
				PlaneBuffer[1] = new Plane(nearBottomRight, farTopRight, nearTopRight);
				PlaneBuffer[2] = new Plane(nearTopRight, farTopRight, nearTopLeft);
				PlaneBuffer[3] = new Plane(nearTopLeft, farBottomLeft, nearBottomLeft);

				// Units of every commander are tested, and a unit without a collider is never
				// selected.
				for(int i = 0; i < Manager.Instance.Commanders.Count; i++)
				{
					var commander = Manager.Instance.Commanders[i];
					foreach (var unit in commander.Units)
					{
						if(unit != null && unit.GetComponent<Collider>() != null && GeometryUtility.TestPlanesAABB(PlaneBuffer, unit.GetComponent<Collider>().bounds))
						{
							buffer.Add(unit);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the queued caster nearest point that is not destroyed and can cast
		/// QueuedAbility, or null. With casters 4 and 2 units away and the nearer one unable to
		/// cast, the farther one is returned.
		/// </summary>
		public static Unit QueueGetCaster(Vector3 point)
		{
			if (QueuedAbility == null || QueuedAbilityCasters == null)
				return null;

			float minDist = float.MaxValue;
			Unit closest = null;
			foreach (var o in QueuedAbilityCasters)
			{
				var controller = o.Controllers.AbilityController;
				if (o.IsDestroyed || controller == null || !controller.CanCast(QueuedAbility))
					continue;

				var dist = Vector3.Distance(o.transform.position, point);
				if (dist < minDist)
				{
					closest = o;
					minDist = dist;
				}
			}
			return closest;
		}

		public static Fury.Database.Ability QueuedAbility { get; private set; }
		public static Fury.General.ReadOnlyList<Unit> QueuedAbilityCasters { get; private set; }

		/// <summary>
		/// Starts the virtual cursor at screen centre and creates the caster list that QueueAbility
		/// later clears and refills.
		/// </summary>
		static Hud()
		{
			SensitivityMouse = 40.0f;
			Position = new Vector2(Screen.width, Screen.height) * 0.5f;
			QueuedAbilityCasters = new Fury.General.ReadOnlyList<Unit>();
		}

		/// <summary>
		/// A null ability or caster list cancels the queue; otherwise only casters whose Properties
		/// list the ability are kept.
		/// </summary>
		public static void QueueAbility(Fury.Database.Ability ability, IEnumerable<Unit> casters)
		{
			if (ability == null || casters == null)
			{
				QueuedAbility = null;
				QueuedAbilityCasters.Clear();
			}
			else
			{
				QueuedAbility = ability;
				QueuedAbilityCasters.Clear();
				foreach (var o in casters)
				{
					if (o.Properties.Abilities.Contains(ability))
						QueuedAbilityCasters.Add(o);
				}
			}
		}

		internal static void Update()
		{
			if (Screen.lockCursor)
			{
				// Mouse Y is negated here and again below, so moving the mouse up raises
				// Position.y, as with Input.mousePosition.
				var mouseDelta = new Vector2(Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y")) * SensitivityMouse;
				Position = new Vector2(Mathf.Clamp(mouseDelta.x + Position.x, 0, Screen.width), Mathf.Clamp(-mouseDelta.y + Position.y, 0, Screen.height));
			}
			else
			{
				Position = Input.mousePosition;
			}

			TriggerLMB = false;
			Shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			if (Input.GetMouseButton(0))
			{
				// Rebuilt only once the cursor is more than 2 pixels from the press point, so
				// small jitter still counts as a click.
				SelectionBox = null;

				if (MouseDownAt == null)
				{
					MouseDownAt = Position;
				}
				else
				{
					var diff = MouseDownAt.Value - Position;
					if (diff.magnitude > 2.0f)
					{
						// Normalised rect between the press point and the cursor. A press at
						// (100,50) with the cursor at (40,80) gives x 40, y 50, width 60, height
						// 30.
						SelectionBox = new Rect(Math.Min(MouseDownAt.Value.x, Position.x), Math.Min(MouseDownAt.Value.y, Position.y), Math.Abs(MouseDownAt.Value.x - Position.x), Math.Abs(MouseDownAt.Value.y - Position.y));
					}
				}
			}
			else
			{
				// A release with no box is a click and sets TriggerLMB for this frame; a box goes
				// to OnDragComplete instead.
				if (MouseDownAt != null)
				{
					if (SelectionBox == null)
					{
						TriggerLMB = true;
					}
					else
					{
						// Exceptions from drag handlers are logged and go no further, so input
						// state is still reset below.
						try
						{
							if (OnDragComplete != null)
								OnDragComplete(SelectionBox.Value);
						}
						catch (Exception e)
						{
							Debug.LogException(e);
						}
					}
				}

				SelectionBox = null;
				MouseDownAt = null;
			}

			TriggerRMB = Input.GetMouseButton(1) && !RMBDownLastFrame;
			LMBDownLastFrame = Input.GetMouseButton(0);
			RMBDownLastFrame = Input.GetMouseButton(1);
		}

		/// <summary>
		/// Cursor position when the left button went down; it is null while the button is up.
		/// </summary>
		static Vector2? MouseDownAt;

		static bool LMBDownLastFrame;
		static bool RMBDownLastFrame;
	}
}
