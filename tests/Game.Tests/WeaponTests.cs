/*
 * Drives soldiers and a worker in a hosted game and checks attack orders through unit state, the
 * weapon controller's target and the Manager's health and death events. The Sword from World.Reset
 * deals 40 damage with a range of 1. Soldiers have 100 health.
 */
using System.Collections.Generic;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Units attacking enemies with their weapons.
	/// </summary>
	public class WeaponTests
	{
		[Fact]
		public void AnAttackOrderClosesInAndHitsUntilTheTargetDies()
		{
			var m = World.Play();
			var attacker = World.Spawn(World.Soldier, 0, Vector3.zero);
			var target = World.Spawn(World.Soldier, 1, new Vector3(6, 0, 0));
			var changes = new List<int>();
			Unit killer = null;
			m.OnHealthAmountChanged += (t, changer, source, change) =>
			{
				Assert.Same(target, t);
				Assert.Same(attacker, changer);
				Assert.Same(World.Sword, source);
				changes.Add(change);
			};
			m.OnUnitDead += (u, k) => killer = k;

			attacker.Order(target);
			World.Frames(2);
			Assert.Equal(UnitStates.AttackingUnit, attacker.State);
			Assert.Same(target, attacker.Controllers.WeaponController.Target);

			Assert.True(World.RunUntil(() => target.IsDestroyed, 5f));
			// Damage is capped at the health that is left, so 100 goes as 40, 40 and then the last
			// 20.
			Assert.Equal(new[] { -40, -40, -20 }, changes);
			Assert.Same(attacker, killer);
			// The attacker ends between 1.7 and 2 units from the target's position.
			Assert.InRange(Vector3.Distance(attacker.transform.position, target.transform.position) - 1f, 0.7f, 1f);
			World.Frames(2);
			Assert.Equal(UnitStates.Idle, attacker.State);
		}

		[Fact]
		public void AlliesAndUnarmedUnitsFollowAndANewOrderEndsTheAttack()
		{
			var m = World.Play();
			var soldier = World.Spawn(World.Soldier, 0, Vector3.zero);
			var ally = World.Spawn(World.Soldier, 0, new Vector3(-3, 0, 0));
			var enemy = World.Spawn(World.Soldier, 1, new Vector3(1.5f, 0, 0));
			var worker = World.Spawn(World.Worker, 0, new Vector3(0, 0, 3));

			// Ordering a soldier onto an ally, or the unarmed worker onto an enemy, gives
			// MovingToTarget instead of an attack.
			soldier.Order(ally);
			worker.Order(enemy);
			World.Frames(2);
			Assert.Equal(UnitStates.MovingToTarget, soldier.State);
			Assert.Null(soldier.Controllers.WeaponController.Target);
			Assert.Equal(UnitStates.MovingToTarget, worker.State);

			// Reaching the attacking state takes three frames, 0.06 s, which is less than the
			// sword's 0.2 s pre-delay. The move order then ends the attack, and the enemy keeps
			// its full 100 health.
			soldier.Order(enemy);
			World.Frames(3);
			Assert.Equal(UnitStates.AttackingUnit, soldier.State);
			soldier.Order(new Vector3(0, 0, -10));
			World.Frames(2);
			Assert.Equal(UnitStates.MovingToPosition, soldier.State);
			Assert.Null(soldier.Controllers.WeaponController.Target);

			Host.Run(1f);
			Assert.Equal(100, enemy.Controllers.VitalityController.Health);
		}
	}
}
