/*
 * Checks the static Hud: mouse state that the Manager updates each frame while Playing, camera
 * panning, focus ray casts and picking units by screen rectangle. TopDownCamera stands 20 above
 * the origin looking straight down. Down casts a ray downward from height 10, and AssertNear
 * compares points within 0.01.
 */
using System.Collections.Generic;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The Hud's input state (run by the Manager while Playing), camera panning, focus and picking.
	/// </summary>
	public class HudTests
	{
		static Camera TopDownCamera()
		{
			var cam = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
			cam.transform.position = new Vector3(0, 20, 0);
			cam.transform.rotation = Quaternion.Euler(90, 0, 0);
			return cam;
		}

		static Ray Down(float x, float z)
		{
			return new Ray(new Vector3(x, 10, z), Vector3.down);
		}

		static void AssertNear(Vector3 expected, Vector3 actual)
		{
			Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", was " + actual);
		}

		[Fact]
		public void ClicksDragsRightButtonShiftAndTheLockedCursor()
		{
			World.Play();
			// Each Step sets the mouse and left button, then runs one frame for the Hud to read
			// them.
			void Step(float x, float y, bool left)
			{
				Host.MousePosition = new Vector3(x, y, 0);
				Host.SetMouseButton(0, left);
				World.Frame();
			}
			Step(100, 100, true);
			Step(102, 100, true);
			// A 2-pixel move while held is not a drag: no box and no click yet; the release gives
			// TriggerLMB for one frame only.
			Assert.Equal((false, null), (Hud.TriggerLMB, Hud.SelectionBox));
			Step(102, 100, false);
			Assert.True(Hud.TriggerLMB);
			Step(102, 100, false);
			Assert.False(Hud.TriggerLMB);

			var dragged = new List<Rect>();
			Fury.General.Action<Rect> onDrag = r => dragged.Add(r);
			Hud.OnDragComplete += onDrag;
			Step(102, 100, true);
			Step(50, 130, true);
			// Dragging from (102, 100) to (50, 130) gives a box from the smaller corner, (50,
			// 100), sized 52 by 30.
			Assert.Equal(new Rect(50, 100, 52, 30), Hud.SelectionBox);
			Step(50, 130, false);
			Hud.OnDragComplete -= onDrag;
			Assert.Equal(new[] { new Rect(50, 100, 52, 30) }, dragged);
			// A completed drag raises OnDragComplete once and does not also count as a click.
			Assert.Equal((false, null), (Hud.TriggerLMB, Hud.SelectionBox));

			Host.SetMouseButton(1, true);
			Host.SetKey(KeyCode.RightShift, true);
			World.Frame();
			// TriggerRMB is true on the frame the button goes down and false while it stays held;
			// either Shift key sets Shift.
			Assert.Equal((true, true), (Hud.TriggerRMB, Hud.Shift));
			Host.SetKey(KeyCode.RightShift, false);
			Host.SetKey(KeyCode.LeftShift, true);
			World.Frame();
			Assert.Equal((false, true), (Hud.TriggerRMB, Hud.Shift));
			Host.SetKey(KeyCode.LeftShift, false);
			World.Frame();
			Assert.False(Hud.Shift);

			Screen.lockCursor = true;
			Host.SetAxis("Mouse X", 0.5f);
			Host.SetAxis("Mouse Y", 0.25f);
			World.Frame();
			// With the cursor locked, Position moves from the last mouse point (50, 130) by each
			// axis times SensitivityMouse. Large moves are clamped to x 1024 and y 0.
			Assert.Equal(new Vector2(50 + 0.5f * Hud.SensitivityMouse, 130 + 0.25f * Hud.SensitivityMouse), Hud.Position);
			Host.SetAxis("Mouse X", 1000);
			Host.SetAxis("Mouse Y", -1000);
			World.Frame();
			Assert.Equal(new Vector2(1024, 0), Hud.Position);
		}

		[Fact]
		public void PanCameraToBacksOffAlongTheViewAndPanCameraKeepsTheHeight()
		{
			World.Reset();
			var cam = TopDownCamera();
			// Pitched 45 degrees down and turned to face +x.
			cam.transform.rotation = Quaternion.Euler(45, 90, 0);
			var forward = cam.transform.forward;

			Hud.PanCameraTo(new Vector3(1, 0, 2), 10);
			// PanCameraTo places the camera 10 back along its view from the target.
			AssertNear(new Vector3(1, 0, 2) - forward * 10, cam.transform.position);

			var before = cam.transform.position;
			// Looking along +x and down: flat forward is +x, right is -z.
			Hud.PanCamera(3, 4);
			AssertNear(before + new Vector3(3, 0, -4), cam.transform.position);
		}

		[Fact]
		public void FocusFindsTheGroundUnderUnitsAndTheTargetOrItsParent()
		{
			World.Play();
			var ground = new GameObject("Ground", typeof(CapsuleCollider)).GetComponent<CapsuleCollider>();
			ground.transform.position = new Vector3(0, -50, 0);
			ground.radius = 50;
			ground.height = 100;
			var unit = World.Spawn(World.Soldier, 0, new Vector3(2, 0, 3));
			unit.gameObject.layer = 8;
			var body = new GameObject("Body").AddComponent<Deposit>();
			var mesh = new GameObject("Mesh", typeof(CapsuleCollider));
			mesh.layer = 8;
			mesh.transform.position = new Vector3(10, 0, 0);
			mesh.transform.parent = body.transform;
			Hud.UnitMask = 1 << 8;
			try
			{
				// The focus point is on the ground beneath the unit, not on the unit's collider,
				// while the unit itself is the target.
				Hud.CalculateFocus(Down(2, 3));
				AssertNear(new Vector3(2, 0, 3), Hud.FocusPoint);
				Assert.Same(unit, Hud.FocusTarget);

				Hud.CalculateFocus(Down(10, 0));
				AssertNear(new Vector3(10, 0, 0), Hud.FocusPoint);
				// The Mesh object carries only a collider, so the Deposit on its parent becomes
				// the target.
				Assert.Same(body, Hud.FocusTarget);

				Hud.CalculateFocus(new Ray(new Vector3(200, 10, 0), new Vector3(0, -1, 1).normalized));
				// This ray misses the ground, which ends at x 50, yet the point is where it
				// crosses y 0: 10 down over 10 along z gives (200, 0, 10).
				AssertNear(new Vector3(200, 0, 10), Hud.FocusPoint);
				Assert.Null(Hud.FocusTarget);
			}
			finally
			{
				// UnitMask is static, so it is put back even when an assertion fails.
				Hud.UnitMask = 0;
			}
		}

		[Fact]
		public void UnitsInRectPickOneByClickOrAllOfTheCommandersInsideTheBox()
		{
			World.Play();
			TopDownCamera();
			var mine = World.Spawn(World.Soldier, 0, new Vector3(5, 0, 5));
			var theirs = World.Spawn(World.Worker, 1, new Vector3(-5, 0, -5));
			World.Spawn(World.Soldier, 0, new Vector3(5, 0, -8));
			var buffer = new List<Unit>();

			// (5, 0, 5) is at screen (678.3, 550.3); (-5, 0, -5) at (345.7, 217.7); (5, 0, -8) at (678.3, 118).
			// Under 3 pixels wide is a click at the centre, however tall: a box would take (5, 0, -8) too.
			Hud.CalculateUnitsInRect(new Rect(677, 100, 2, 900), buffer);
			// The click at the rect's centre, x 678, takes only the unit under it.
			Assert.Equal(new[] { mine }, buffer);

			Hud.CalculateUnitsInRect(new Rect(300, 180, 420, 420), buffer);
			Assert.Equal(new[] { mine, theirs }, buffer);

			// A click at (512, 384) with no unit under it leaves the buffer, which held two units,
			// empty.
			Hud.CalculateUnitsInRect(new Rect(511, 383, 2, 2), buffer);
			Assert.Empty(buffer);
		}
	}
}
