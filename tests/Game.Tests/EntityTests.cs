/*
 * Checks units, deposits, token stacks, tags, owners, health and energy in a game already Playing.
 * Changes are issued through a Manager call, a stub interface or an entity method, and take effect
 * only after World.Frames. They are then read back from the entity's controllers and from the
 * Manager's events. Stubs returned by CreateUnit and CreateDeposit carry an Identifier that m.Find
 * turns into the live behaviour once the frames have run.
 */
using System.Collections.Generic;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Units, deposits, token stacks, tags, owners, health and energy with the game Playing.
	/// </summary>
	public class EntityTests
	{
		[Fact]
		public void CreateUnitMakesAnOwnedUnitFromThePrefabThatTheStubReaches()
		{
			var m = World.Play();
			Unit created = null;
			m.OnUnitCreated += u => created = u;

			// The last argument becomes the new unit's tag, read back below as Tag[0] = 7.
			IUnit stub = m.CreateUnit(World.Soldier, m.Commanders[0], new Vector3(3, 0, 0), new byte[] { 7 });
			World.Frames(3);

			var unit = m.Find<Unit>(stub.Identifier);
			Assert.Same(unit, created);
			Assert.Equal("Soldier(Clone)", unit.name);
			Assert.Equal(3f, unit.transform.position.x);
			Assert.Same(m.Commanders[0], unit.Owner);
			Assert.Same(unit, m.Commanders[0].Units[stub.Identifier]);
			Assert.Equal(UnitStates.Idle, unit.State);
			Assert.NotNull(unit.Controllers.WeaponController);
			Assert.Equal(7, unit.Controllers.TagController.Tag[0]);

			// Health changed through the stub reaches the unit: a Soldier's 100 less 30 is 70.
			stub.ModifyHealth(-30, null, World.Sword);
			World.Frames(2);
			Assert.Equal(70, unit.Controllers.VitalityController.Health);
		}

		[Fact]
		public void CreateDepositRunsItsHooksAndKillRemovesIt()
		{
			RecordingDeposit type = null;
			// The setup callback loads a RecordingDeposit definition whose Calls list logs its
			// creation and removal hooks.
			var m = World.Play(() => type = Host.LoadAsset<RecordingDeposit>("Silver", new { _Prefab = Host.Prefab("Silver") }));
			var events = new List<string>();
			m.OnDepositCreated += d => events.Add("created");
			m.OnDepositRemoved += d => events.Add("removed");

			IDeposit stub = m.CreateDeposit(type, new Vector3(0, 0, 5), null);
			World.Frames(3);
			var deposit = m.Find<Deposit>(stub.Identifier);
			Assert.Equal(UnitStates.Idle, deposit.State);
			Assert.Equal(new[] { "created" }, type.Calls);

			deposit.Kill();
			World.Frames(2);
			Assert.True(deposit.IsDestroyed);
			Assert.Null(m.Find<Deposit>(stub.Identifier));
			Assert.Equal(new[] { "created", "removed" }, type.Calls);
			// The definition's hooks and the Manager's events both see creation then removal, once
			// each.
			Assert.Equal(new[] { "created", "removed" }, events);
		}

		[Fact]
		public void TokenStacksOnAUnitADepositAndACommanderGrowAndReportTheirStates()
		{
			RecordingToken token = null;
			var m = World.Play(() => token = Host.LoadAsset<RecordingToken>("Poison Token"));
			IUnit unit = m.CreateUnit(World.Soldier, m.Commanders[0], Vector3.zero, null);
			IDeposit deposit = m.CreateDeposit(World.Gold, new Vector3(0, 0, 5), null);
			World.Frames(3);
			var changes = new List<int>();
			// Only the old value is recorded, which shows how the state array grows.
			m.OnTokenStackStateChanged += (s, index, oldValue, newValue) => changes.Add(oldValue);

			var entities = new IEntity[] { m.Find<Unit>(unit.Identifier), m.Find<Deposit>(deposit.Identifier), m.Commanders[0] };
			unit.CreateTokenStack(token, new byte[] { 1, 2 });
			deposit.CreateTokenStack(token, new byte[] { 1, 2 });
			// m.NewBodyID++ hands over the current identifier and then advances it, so the
			// commander's stack gets a fresh one.
			m.CreateStack(m.NewBodyID++, m.Commanders[0].Identifier, token, new byte[] { 1, 2 }, Manager.Empty);
			World.Frames(2);

			foreach (IEntity entity in entities)
			{
				Stack stack = entity.Controllers.TokenController.Stacks[0];
				Assert.Same(entity, stack.Owner);
				// From states {1, 2}, writing 9 at index 4 zero-fills the array to five entries
				// with an old value of 0. Writing 5 at index 1 replaces 2, giving {1, 5, 0, 0, 9}.
				m.ModifyStackState(entity.Identifier, stack.Identifier, 4, 9, Manager.Empty);
				m.ModifyStackState(entity.Identifier, stack.Identifier, 1, 5, Manager.Empty);
				World.Frames(2);
				Assert.Equal(new byte[] { 1, 5, 0, 0, 9 }, stack.States);

				m.RemoveStack(entity.Identifier, stack.Identifier, Manager.Empty);
				World.Frames(2);
				Assert.Equal(0, entity.Controllers.TokenController.Stacks.Count);
			}

			// Each of the three owners contributes old values 0 then 2.
			Assert.Equal(new[] { 0, 2, 0, 2, 0, 2 }, changes);
			// GetRange(0, 6) covers the three creations, then the first owner's two changes and
			// its removal.
			Assert.Equal(new[] { "created", "created", "created", "changed 4: 0 -> 9", "changed 1: 2 -> 5", "removed" }, token.Calls.GetRange(0, 6));
		}

		[Fact]
		public void TagsOwnersAndLookups()
		{
			var m = World.Play();
			var unit = World.Spawn(World.Soldier, 0, Vector3.zero);
			var far = World.Spawn(World.Soldier, 0, new Vector3(20, 0, 0));
			IDeposit stub = m.CreateDeposit(World.Gold, new Vector3(0, 0, 5), null);
			World.Frames(3);
			var deposit = m.Find<Deposit>(stub.Identifier);

			unit.SetTag(new byte[] { 1 });
			deposit.SetTag(new byte[] { 2 });
			m.Commanders[1].SetTag(new byte[] { 3 });
			World.Frames(2);
			Assert.Equal(new byte[] { 1 }, unit.Controllers.TagController.Tag);
			Assert.Equal(new byte[] { 2 }, deposit.Controllers.TagController.Tag);
			Assert.Equal(new byte[] { 3 }, m.Commanders[1].Controllers.TagController.Tag);

			// After the owner change the unit leaves Commander One's Units but Find still returns
			// it; commanders are found by their index cast to int.
			unit.ChangeOwner(CommanderIndices.Two);
			World.Frames(2);
			Assert.Same(m.Commanders[1], unit.Owner);
			Assert.False(m.Commanders[0].Units.ContainsKey(unit.Identifier));
			Assert.Same(unit, m.Find<Unit>(unit.Identifier));
			Assert.Same(m.Commanders[1], m.Find<Commander>((int)CommanderIndices.Two));

			var found = new List<Unit>();
			// FindUnits counts a commander's own units within the radius. The origin unit now
			// belongs to Commander Two, and Commander One's far soldier at x 20 is counted only
			// once the radius reaches 20.
			Assert.Equal(1, m.Commanders[1].FindUnits(Vector3.zero, 1f, found));
			Assert.Equal(0, m.Commanders[0].FindUnits(Vector3.zero, 1f, new List<Unit>()));
			Assert.Equal(1, m.Commanders[0].FindUnits(Vector3.zero, 20f, new List<Unit>()));
		}

		[Fact]
		public void HealthIsClampedAndAUnitAtZeroDies()
		{
			var m = World.Play();
			var attacker = World.Spawn(World.Soldier, 0, Vector3.zero);
			var target = World.Spawn(World.Soldier, 1, new Vector3(10, 0, 0));
			var changes = new List<int>();
			Unit dead = null, killer = null;
			m.OnHealthAmountChanged += (t, changer, source, change) => changes.Add(change);
			m.OnUnitDead += (u, k) => { dead = u; killer = k; };
			var vitality = target.Controllers.VitalityController;

			target.ModifyHealth(-30, attacker, World.Sword);
			World.Frames(2);
			Assert.Equal(70, vitality.Health);
			Assert.Same(attacker, vitality.LastAttacker);

			target.ModifyHealth(50, attacker, World.Sword);
			World.Frames(2);
			// Healing 50 from 70 stops at 100, so the reported change is 30.
			Assert.Equal(100, vitality.Health);
			Assert.Same(attacker, vitality.LastHealer);

			target.ModifyHealth(-500, attacker, World.Sword);
			World.Frames(3);
			// The blow of -500 is reported as -100, only the health that was left.
			Assert.Equal(new[] { -30, 30, -100 }, changes);
			Assert.True(target.IsDestroyed);
			Assert.Same(target, dead);
			Assert.Same(attacker, killer);
			Assert.False(m.Commanders[1].Units.ContainsKey(target.Identifier));
			// Death removes the collider and drops the unit from its owner and from Find.
			Assert.Null(target.gameObject.GetComponent<Collider>());
			Assert.Null(m.Find<Unit>(target.Identifier));
		}

		[Fact]
		public void GeneratorsStartFullRegenerateAndReportEnergyChanges()
		{
			var m = World.Play();
			var unit = World.Spawn(World.Soldier, 0, Vector3.zero);
			var changes = new List<int>();
			m.OnEnergyAmountChanged += (u, energy, change) => changes.Add(change);
			var generator = unit.Controllers.VitalityController.Generators[World.Mana];
			// A Soldier's Mana generator starts full at 50.
			Assert.Equal(50, generator.Amount);

			unit.ModifyEnergy(World.Mana, -30);
			World.Frames(2);
			unit.ModifyEnergy(World.Mana, 10);
			// A change of 0 raises no event, so 50 - 30 + 10 = 30 with changes {-30, 10}.
			unit.ModifyEnergy(World.Mana, 0);
			World.Frames(2);
			Assert.Equal(30, generator.Amount);
			Assert.Equal(new[] { -30, 10 }, changes);
			// HasEnergy is true for an amount equal to what is held.
			Assert.True(unit.Controllers.VitalityController.HasEnergy(World.Mana, 30));
			Assert.False(unit.Controllers.VitalityController.HasEnergy(World.Mana, 31));

			// 1.1 of run time regenerates 30 to 35.
			Host.Run(1.1f);
			Assert.Equal(35, generator.Amount);
		}
	}
}
