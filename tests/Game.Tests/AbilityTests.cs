/*
 * Tests run a game world frame by frame through the World helper. Play hands World.Play a setup
 * callback that loads the Bolt, Quake, Mage and Stun assets into the fields, then hooks the
 * manager's order event. Each test then spawns units, gives orders and advances frames before
 * checking what RecordingAbility recorded and the caster's state. Frames advances a set number of
 * frames. RunUntil advances until a condition holds within the given limit and reports whether it
 * did. The asset fields are assigned only inside that setup callback, so each test calls Play
 * before using them.
 */
using System.Collections.Generic;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;
using Library = Fury.Database;

namespace Game.Tests
{
	/// <summary>
	/// Casting abilities on order, and the Hud's queued casters.
	/// </summary>
	public class AbilityTests
	{
		RecordingAbility Bolt, Quake;
		Stun Stun;
		Library.Unit Mage;
		List<OrderTypes> Orders = new List<OrderTypes>();

		Manager Play()
		{
			var m = World.Play(() =>
			{
				Bolt = Host.LoadAsset<RecordingAbility>("Bolt", new { _RequiresTarget = true, _CastRange = 2f });
				Quake = Host.LoadAsset<RecordingAbility>("Quake", new { _CastRange = 3f });
				Mage = Host.LoadAsset<Library.Unit>("Mage", new { _Prefab = Host.Prefab("Mage"), _Abilities = new[] { Bolt, Quake } });
				Stun = Host.LoadAsset<Stun>("Stun", new { _Duration = 50f });
			});
			// Records the type of each order the manager reports; the refusal test expects this
			// list to stay empty.
			m.OnOrderGiven += (u, order) => Orders.Add(order);
			return m;
		}

		[Fact]
		public void ACastOrderClosesToCastRangeAndCastsOnce()
		{
			Play();
			var mage = World.Spawn(Mage, 0, Vector3.zero);
			// Eight units away puts the target far beyond Bolt's cast range of 2, so the mage has
			// to walk first; the only reported order is ToCast.
			var target = World.Spawn(World.Soldier, 1, new Vector3(8, 0, 0));

			mage.Order(Bolt, target, Vector3.zero);
			World.Frames(2);
			Assert.Equal(new[] { OrderTypes.ToCast }, Orders);
			Assert.Equal(UnitStates.CastingAbility, mage.State);
			Assert.True(World.RunUntil(() => Bolt.Casts.Count > 0, 3f));
			// Less one unit, the remaining gap must fall between 1.5 and 2: the mage stops just
			// inside Bolt's range rather than walking up to the target.
			Assert.InRange(Vector3.Distance(mage.transform.position, target.transform.position) - 1f, 1.5f, 2f);
			World.Frames(5);
			Assert.Equal(new Targetable[] { target }, Bolt.Casts);
			Assert.Equal(UnitStates.Idle, mage.State);

			// Quake needs no target, so its cast records null, and the mage ends 2.5 to 3 from the
			// point, inside Quake's range of 3.
			mage.Order(Quake, null, new Vector3(0, 0, -10));
			Assert.True(World.RunUntil(() => Quake.Casts.Count > 0, 3f));
			Assert.Null(Quake.Casts[0]);
			Assert.InRange(Vector3.Distance(mage.transform.position, new Vector3(0, 0, -10)), 2.5f, 3f);
		}

		[Fact]
		public void NothingIsCastWithoutTheAbilityATargetOrPassingChecks()
		{
			Play();
			var mage = World.Spawn(Mage, 0, Vector3.zero);
			var soldier = World.Spawn(World.Soldier, 0, new Vector3(0, 0, 2));
			var target = World.Spawn(World.Soldier, 1, new Vector3(1.5f, 0, 0));

			// Four refusals in turn: a soldier without Bolt, no target for an ability that
			// requires one, OnCheckUseOnTarget false, then OnCheckUse false; the target at 1.5 is
			// inside range, so distance is not the reason.
			soldier.Order(Bolt, target, Vector3.zero);
			mage.Order(Bolt, null, Vector3.zero);
			Bolt.UsableOnTarget = false;
			mage.Order(Bolt, target, Vector3.zero);
			World.Frames(2);
			Bolt.UsableOnTarget = true;
			Bolt.Usable = false;
			mage.Order(Bolt, target, Vector3.zero);
			World.Frames(3);

			Assert.Empty(Orders);
			Assert.Empty(Bolt.Casts);
			Assert.Equal(UnitStates.Idle, mage.State);
		}

		[Fact]
		public void AStunnedUnitCastsNothingUntilTheStunIsRemoved()
		{
			Play();
			var mage = World.Spawn(Mage, 0, Vector3.zero);
			var target = World.Spawn(World.Soldier, 1, new Vector3(1, 0, 0));
			// Stun's duration of 50 outlasts the few frames run here, so only RemoveStatus lifts
			// it.
			mage.AddStatus(Stun, null);
			World.Frames(2);

			mage.Order(Bolt, target, Vector3.zero);
			World.Frames(2);
			Assert.Empty(Bolt.Casts);
			Assert.Equal(UnitStates.Idle, mage.State);

			mage.RemoveStatus(Stun);
			World.Frames(2);
			mage.Order(Bolt, target, Vector3.zero);
			World.Frames(3);
			Assert.Equal(new Targetable[] { target }, Bolt.Casts);
		}

		[Fact]
		public void TheHudQueuesCastersWithTheAbilityAndPicksTheNearestThatCanCast()
		{
			Play();
			var near = World.Spawn(Mage, 0, Vector3.zero);
			var far = World.Spawn(Mage, 0, new Vector3(5, 0, 0));
			var soldier = World.Spawn(World.Soldier, 0, new Vector3(4, 0, 0));

			// The soldier has no Bolt and is left out. From (4, 0, 0) far is one unit away and
			// near four, so far is picked; once far dies near is picked, and with Bolt unusable no
			// caster is returned.
			Hud.QueueAbility(Bolt, new[] { near, far, soldier });
			Assert.Equal(new[] { near, far }, Hud.QueuedAbilityCasters);
			Assert.Same(far, Hud.QueueGetCaster(new Vector3(4, 0, 0)));

			far.Kill();
			World.Frames(2);
			Assert.Same(near, Hud.QueueGetCaster(new Vector3(4, 0, 0)));
			Bolt.Usable = false;
			Assert.Null(Hud.QueueGetCaster(new Vector3(4, 0, 0)));
		}
	}
}
