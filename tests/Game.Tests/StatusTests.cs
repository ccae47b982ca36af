/*
 * Checks statuses on spawned soldiers in a hosted game from World.Play. Its build callback loads
 * each status asset, so the asset exists before the game starts. Each test adds statuses and runs
 * game time. It then checks the unit's controllers and the events that the Manager raises.
 */
using System.Collections.Generic;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Statuses on units: duration, periodic effects, stun, orders and modifiers.
	/// </summary>
	public class StatusTests
	{
		[Fact]
		public void AStatusEndsAfterItsDurationRestartsWhenAddedAgainAndEndsAtOnceWhenRemoved()
		{
			RecordingStatus slow = null;
			var m = World.Play(() => slow = Host.LoadAsset<RecordingStatus>("Slow", new { _Duration = 1f, _Effect = Host.Prefab("Sparks") }));
			var unit = World.Spawn(World.Soldier, 0, Vector3.zero);
			var events = new List<string>();
			m.OnStatusAdded += (t, from, s) => events.Add("added");
			m.OnStatusRemoved += (t, from, s) => events.Add("removed");

			unit.AddStatus(slow, null);
			// Two frames are enough for the status to spawn its effect prefab.
			World.Frames(2);
			Assert.NotNull(GameObject.Find("Sparks(Clone)"));
			Host.Run(0.6f);
			// Re-adding the status at about 0.64 s restarts its one-second duration. At 1.24 s one
			// status remains, and at 1.74 s, 1.1 s after the re-add, the status and its effect are
			// gone.
			unit.AddStatus(slow, null);
			Host.Run(0.6f);
			Assert.Single(unit.Controllers.StatusController.Statuses);
			Host.Run(0.5f);
			Assert.Empty(unit.Controllers.StatusController.Statuses);
			Assert.Null(GameObject.Find("Sparks(Clone)"));

			unit.AddStatus(slow, null);
			World.Frames(2);
			unit.RemoveStatus(slow);
			World.Frames(2);
			// The Manager raises an added event on every add, the re-add included, but only one
			// removed event each time the status ends. The status itself records one added and
			// removed pair for each lifetime.
			Assert.Equal(new[] { "added", "removed tag", "added", "removed tag" }, slow.Calls);
			Assert.Equal(new[] { "added", "added", "removed", "added", "removed" }, events);
		}

		[Fact]
		public void PeriodicStatusesActEachPeriodStunsCancelOrdersAndRootsIgnoreThem()
		{
			Poison poison = null;
			Stun stun = null;
			Root root = null;
			World.Play(() =>
			{
				poison = Host.LoadAsset<Poison>("Poison", new { _Duration = 2.2f });
				stun = Host.LoadAsset<Stun>("Stun", new { _Duration = 5f });
				root = Host.LoadAsset<Root>("Root", new { _Duration = 5f });
			});
			var poisoned = World.Spawn(World.Soldier, 0, Vector3.zero);
			var stunned = World.Spawn(World.Soldier, 0, new Vector3(0, 0, 5));
			var rooted = World.Spawn(World.Soldier, 0, new Vector3(0, 0, 10));

			poisoned.AddStatus(poison, null);
			stunned.AddStatus(stun, null);
			// The first order is given before the root and still carries the unit to x = 10. The
			// later order toward -10 comes while the unit is rooted and is ignored.
			rooted.Order(new Vector3(10, 0, 10));
			rooted.AddStatus(root, null);
			World.Frames(2);
			stunned.Order(new Vector3(10, 0, 5));
			rooted.Order(new Vector3(-10, 0, 10));
			Host.Run(2.5f);

			// A 2.2 s poison takes the soldier from 100 health down to 60 by 2.5 s. The stunned
			// unit never leaves x = 0, and its order leaves it Idle.
			Assert.Equal(60, poisoned.Controllers.VitalityController.Health);
			Assert.Equal(0f, stunned.transform.position.x);
			Assert.Equal(UnitStates.Idle, stunned.State);
			Assert.Equal(10f, rooted.transform.position.x, 3);
		}

		[Fact]
		public void ModifiersRaiseMaxHealthSlowMovementAndScaleHealthChanges()
		{
			Curse curse = null;
			var m = World.Play(() => curse = Host.LoadAsset<Curse>("Curse", new { _Duration = 10f }));
			var cursed = World.Spawn(World.Soldier, 0, Vector3.zero);
			var other = World.Spawn(World.Soldier, 1, new Vector3(0, 0, 5));
			var changes = new List<int>();
			m.OnHealthAmountChanged += (t, changer, source, change) => changes.Add(change);

			cursed.AddStatus(curse, null);
			World.Frames(2);
			// The curse raises max health from the soldier's 100 to 150, and it halves the move
			// rate of 5 to a speed of 2.5.
			Assert.Equal(150, cursed.Controllers.VitalityController.MaxHealth);
			cursed.Order(new Vector3(10, 0, 0));
			World.Frames(2);
			Assert.Equal(2.5f, cursed.Controllers.MovementController.Velocity.magnitude, 3);

			cursed.ModifyHealth(-10, null, World.Sword);
			other.ModifyHealth(-10, cursed, World.Sword);
			World.Frames(2);
			// The same -10 becomes -20 when the cursed unit takes it, and -5 when the cursed unit
			// deals it.
			Assert.Equal(new[] { -20, -5 }, changes);
		}
	}
}
