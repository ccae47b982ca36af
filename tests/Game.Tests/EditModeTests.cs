/*
 * Checks Unit and Deposit components in edit mode, where Host.IsPlaying is false, and one trigger
 * case in a played game. Each test resets the world and builds GameObjects with the Capsule and
 * EditorUnit helpers. It then runs World frames so the components do their per-frame work, and
 * asserts on the components left on each object, collider shapes, positions and the Host log.
 */
using System.Collections.Generic;
using Fury.Behaviors;
using UnityEngine;
using Xunit;
using Library = Fury.Database;

namespace Game.Tests
{
	/// <summary>
	/// The editor-time checks on units and deposits, and trigger events with the game Playing.
	/// </summary>
	public class EditModeTests
	{
		/// <summary>
		/// Builds a named GameObject with a CapsuleCollider at a position. isStatic separates
		/// ground that editor units and deposits land on from loose objects such as the Crate
		/// below.
		/// </summary>
		static CapsuleCollider Capsule(string name, Vector3 position, float radius, float height, bool isStatic = false)
		{
			var col = new GameObject(name, typeof(CapsuleCollider)).GetComponent<CapsuleCollider>();
			col.gameObject.isStatic = isStatic;
			col.transform.position = position;
			col.radius = radius;
			col.height = height;
			return col;
		}

		/// <summary>
		/// Adds a Unit to the object and assigns its _Properties through Host.Apply, which hands
		/// the same component back.
		/// </summary>
		static Unit EditorUnit(GameObject go, Library.Unit properties)
		{
			return Host.Apply(go.AddComponent<Unit>(), new { _Properties = properties });
		}

		[Fact]
		public void ASecondUnitOrDepositOnAnObjectIsRemovedWithAWarning()
		{
			World.Reset();
			Host.IsPlaying = false;
			var units = new GameObject("Units");
			// On each object the component added first survives: the first of two Units, and the
			// Deposit added before a Unit.
			var first = EditorUnit(units, World.Soldier);
			EditorUnit(units, World.Soldier);
			var mixed = new GameObject("Mixed");
			var deposit = mixed.AddComponent<Deposit>();
			EditorUnit(mixed, World.Soldier);
			World.Frame();

			Assert.Equal(new Targetable[] { first }, units.GetComponents<Targetable>());
			Assert.Equal(new Targetable[] { deposit }, mixed.GetComponents<Targetable>());
			Assert.Equal(2, Host.Log.FindAll(l => l == "Warning: Cannot support more than one Unit or Deposit on a GameObject.").Count);
		}

		[Fact]
		public void AUnitsColliderIsSizedFromItsPropertiesAndItIsClampedOntoStaticGround()
		{
			World.Reset();
			Host.IsPlaying = false;
			var giant = Host.LoadAsset<Library.Unit>("Giant", new { _Radius = 1.5f, _Height = 3f });
			Capsule("Ground", new Vector3(0, -50, 0), 50, 100, true);
			Capsule("Ledge", new Vector3(-3, 1.5f, 0), 0.5f, 1, true);
			Capsule("Crate", new Vector3(3, 2, 0), 1, 2);
			// This collider is a trigger, lies along x (direction 0), is offset and is wrongly
			// sized. The Unit keeps this same collider and corrects it to the Giant's radius 1.5
			// and height 3, along y (direction 1). Its centre y becomes half the height, 1.5, so
			// the capsule's base sits at the transform.
			var wrong = Capsule("Sized", new Vector3(3, 5, 0), 0.2f, 7);
			wrong.isTrigger = true;
			wrong.direction = 0;
			wrong.center = new Vector3(1, 1, 1);
			var sized = EditorUnit(wrong.gameObject, giant);
			var onLedge = EditorUnit(new GameObject("OnLedge"), World.Soldier);
			onLedge.transform.position = new Vector3(-3, 5, 0);
			var free = EditorUnit(new GameObject("Free"), World.Soldier);
			// With clamping off the unit stays at y 5, though it still gets a Soldier-sized
			// collider of height 0.5.
			free.IsClampedToSurface = false;
			free.transform.position = new Vector3(20, 5, 0);
			World.Frames(2);

			var col = Assert.Single(sized.gameObject.GetComponents<Collider>()) as CapsuleCollider;
			Assert.Same(wrong, col);
			Assert.False(col.isTrigger);
			Assert.Equal(new[] { 1.5f, 3f, 1 }, new[] { col.radius, col.height, col.direction });
			Assert.Equal(new Vector3(0, 1.5f, 0), col.center);
			Assert.Equal(0.5f, Assert.IsType<CapsuleCollider>(free.GetComponent<Collider>()).height);

			// Ground's top is -50 + 100 / 2 = 0. The Crate under this unit spans y 1 to 3 but is
			// not static, so the unit falls past it to 0. The Ledge's top is 1.5 + 1 / 2 = 2.
			Assert.Equal(0f, sized.transform.position.y, 2);
			Assert.Equal(2f, onLedge.transform.position.y, 2);
			Assert.Equal(5f, free.transform.position.y);
		}

		[Fact]
		public void AnEditorDepositGetsItsColliderAndIsClampedOntoStaticGround()
		{
			World.Reset();
			Host.IsPlaying = false;
			var ore = Host.LoadAsset<Library.Deposit>("Ore", new { _Radius = 1.5f, _Height = 1f });
			// Ground's top here is -48 + 50 = 2, where both deposits are expected to rest; the
			// Deposit with no properties gets no collider but is clamped all the same.
			Capsule("Ground", new Vector3(0, -48, 0), 50, 100, true);
			var sized = Host.Apply(new GameObject("Ore").AddComponent<Deposit>(), new { _Properties = ore });
			sized.transform.position = new Vector3(0, 6, 0);
			var bare = new GameObject("Bare").AddComponent<Deposit>();
			bare.transform.position = new Vector3(3, 6, 0);
			World.Frames(3);

			var col = Assert.IsType<CapsuleCollider>(sized.GetComponent<Collider>());
			Assert.False(col.isTrigger);
			Assert.Equal(new[] { 1.5f, 1f }, new[] { col.radius, col.height });
			Assert.Equal(2f, sized.transform.position.y, 2);
			Assert.Null(bare.GetComponent<Collider>());
			Assert.Equal(2f, bare.transform.position.y, 2);
		}

		[Fact]
		public void OnlyUnitsThatRegisterForTriggersReportEnteringOne()
		{
			var m = World.Play();
			// Direction 2 lays the zone along z, covering z -5 to 5 at x 5, so both units, at z -2
			// and 2, pass through it.
			var zone = Capsule("Zone", new Vector3(5, 0, 0), 1, 10);
			zone.isTrigger = true;
			zone.direction = 2;
			var entered = new List<(Unit, Collider)>();
			m.OnUnitEnterTrigger += (u, c) => entered.Add((u, c));

			// A Rigidbody on the worker's prefab lets the engine send it OnTriggerEnter too.
			World.Worker.Prefab.AddComponent<Rigidbody>();
			var soldier = World.Spawn(World.Soldier, 0, new Vector3(0, 0, -2));
			var worker = World.Spawn(World.Worker, 0, new Vector3(0, 0, 2));
			soldier.Order(new Vector3(10, 0, -2));
			worker.Order(new Vector3(10, 0, 2));
			Assert.True(World.RunUntil(() => soldier.transform.position.x > 9 && worker.transform.position.x > 9, 5));

			Assert.Equal(new[] { (soldier, (Collider)zone) }, entered);
		}
	}
}
