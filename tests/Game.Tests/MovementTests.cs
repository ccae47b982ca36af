/*
 * Checks units moving under orders: to a point, after a target, and as a group through
 * Commander.OrderGroupToPosition. It also covers the Animator choosing clips and a custom agent
 * type set on the Manager. Positions are read after World.RunUntil or a fixed number of frames,
 * and Gap gives the edge-to-edge distance that the following and packing checks use.
 */
using System.Collections.Generic;
using System.Linq;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Xunit;
using Library = Fury.Database;

namespace Game.Tests
{
	/// <summary>
	/// Units moving on orders, in formation, with animations and with a custom agent.
	/// </summary>
	public class MovementTests
	{
		/// <summary>
		/// An agent that arrives at once, as a game's own agent type may.
		/// </summary>
		public class TeleportAgent : MonoBehaviour, INavMeshAgent
		{
			/// <summary>
			/// Velocity is always zero and Stop does nothing. SetDestination moves the transform
			/// straight to the destination, so an order finishes at once.
			/// </summary>
			public Vector3 velocity { get { return Vector3.zero; } }
			public float radius { get; set; }
			public float acceleration { get; set; }
			public float angularSpeed { get; set; }
			public float speed { get; set; }
			public Vector3 nextPosition { get; set; }
			public Vector3 destination { get; private set; }
			public bool updatePosition { get; set; }
			public bool updateRotation { get; set; }
			/// <summary>
			/// A destroyed MonoBehaviour compares equal to null under Unity's equality, which is
			/// what this reports.
			/// </summary>
			public bool isDestroyed { get { return this == null; } }
			public void Stop() { }
			public void Destroy() { Object.Destroy(this); }
			public void SetDestination(Vector3 d) { destination = d; transform.position = d; }
		}

		/// <summary>
		/// Centre distance less both radii: 0 when touching, below 0 when overlapping.
		/// </summary>
		static float Gap(Targetable a, Targetable b)
		{
			return Vector3.Distance(a.transform.position, b.transform.position) - a.Radius - b.Radius;
		}

		[Fact]
		public void AnOrderToAPositionMovesTheUnitThereThenIdle()
		{
			var m = World.Play();
			var unit = World.Spawn(World.Soldier, 0, Vector3.zero);
			var orders = new List<OrderTypes>();
			m.OnOrderGiven += (u, order) => orders.Add(order);

			unit.Order(new Vector3(5, 0, 0));
			World.Frames(2);
			Assert.Equal(new[] { OrderTypes.ToPosition }, orders);
			Assert.Equal(UnitStates.MovingToPosition, unit.State);
			// A Soldier moves at 5, so the 5-unit trip takes about 1 and fits the limit of 2.
			Assert.Equal(5f, unit.Controllers.MovementController.Velocity.magnitude, 3);

			Assert.True(World.RunUntil(() => unit.State == UnitStates.Idle, 2f));
			Assert.Equal(5f, unit.transform.position.x, 3);
		}

		[Fact]
		public void AnOrderAtAnAllyOrADepositFollowsIt()
		{
			var m = World.Play();
			var unit = World.Spawn(World.Soldier, 0, Vector3.zero);
			var ally = World.Spawn(World.Soldier, 0, new Vector3(6, 0, 0));

			unit.Order(ally);
			World.Frames(2);
			Assert.Equal(UnitStates.MovingToTarget, unit.State);
			// Ordering at an ally follows it without making it the weapon's target.
			Assert.Null(unit.Controllers.WeaponController.Target);
			Assert.True(World.RunUntil(() => Gap(unit, ally) <= 0.01f, 3f));

			ally.Order(new Vector3(6, 0, 8));
			World.RunUntil(() => ally.State == UnitStates.Idle, 3f);
			Assert.True(World.RunUntil(() => Gap(unit, ally) <= 0.01f, 1f));
			// When the ally moves on, the follower keeps up and stays MovingToTarget.
			Assert.Equal(UnitStates.MovingToTarget, unit.State);

			var deposit = m.Find<Deposit>(m.CreateDeposit(World.Gold, new Vector3(-6, 0, 0), null).Identifier);
			World.Frames(3);
			// The deposit is taken from m.Deposits once three frames have run.
			deposit = m.Deposits.First();
			unit.Order(deposit);
			Assert.True(World.RunUntil(() => Gap(unit, deposit) <= 0.01f, 4f));
			Assert.Same(deposit, unit.Controllers.MovementController.TargetUnit);
		}

		[Fact]
		public void AGroupOrderPacksTheCommandersUnitsAroundTheTarget()
		{
			var m = World.Play();
			var mine = new[] { Vector3.zero, new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1) }.Select(p => World.Spawn(World.Soldier, 0, p)).ToList();
			var theirs = World.Spawn(World.Soldier, 1, new Vector3(3, 0, 3));
			var me = m.Commanders[0];

			Assert.False(me.OrderGroupToPosition(null, Vector3.zero));
			Assert.False(me.OrderGroupToPosition(new[] { theirs }, Vector3.zero));
			// A null group and a group holding none of the commander's units both return false. A
			// mixed group returns true but moves only the commander's own units, so theirs stays
			// at x 3.
			Assert.True(me.OrderGroupToPosition(mine.Concat(new[] { theirs }), new Vector3(20, 0, 0)));
			World.Frames(2);

			Assert.True(World.RunUntil(() => mine.All(u => u.State == UnitStates.Idle), 6f));
			foreach (var a in mine)
			{
				Assert.InRange(Vector3.Distance(a.transform.position, new Vector3(20, 0, 0)), 0f, 1.5f);
				foreach (var b in mine.Where(b => b != a))
				{
					// The sweep starts 1000 units out in single precision, which leaves about 0.01.
					Assert.True(Gap(a, b) >= -0.02f);
				}
			}
			Assert.Equal(3f, theirs.transform.position.x);

			// A circle moving away from a circle beside it is not stopped.
			Assert.Equal(new Vector2(10, 0), BoundingCircle.SweepSphere(new Vector2(3, 0), new Vector2(10, 0), 1f, new[] { new BoundingCircle(Vector2.zero, 1f, null) }));
		}

		[Fact]
		public void TheAnimatorPlaysClipsBySpeedAndHonoursPriorityAndDuration()
		{
			var types = new List<Library.Unit>();
			World.Play(() =>
			{
				var prefab = Host.Prefab("Runner", typeof(Fury.Behaviors.Animator));
				Host.Apply(prefab.GetComponent<Fury.Behaviors.Animator>(), new
				{
					Idle = new AnimationClip { name = "Idle" },
					Walk = new AnimationClip { name = "Walk" },
					Run = new AnimationClip { name = "Run" },
					Sprint = new AnimationClip { name = "Sprint" },
					Attack = new[] { new AnimationClip { name = "Attack" } },
					Death = new[] { new AnimationClip { name = "Death" } },
				});
				foreach (var rate in new[] { 1.5f, 3f, 5f })
				{
					// Move rates 1.5, 3 and 5 are expected to play Walk, Run and Sprint.
					types.Add(Host.LoadAsset<Library.Unit>("Runner " + rate, new { _Prefab = prefab, _MoveRate = rate, _Weapon = World.Sword }));
				}
			});

			Unit unit = null;
			foreach (var (type, clip) in types.Zip(new[] { "Walk", "Run", "Sprint" }))
			{
				// Each runner starts 3 apart on z and is ordered straight along x.
				unit = World.Spawn(type, 0, new Vector3(0, 0, types.IndexOf(type) * 3));
				unit.Order(new Vector3(20, 0, unit.transform.position.z));
				World.Frames(3);
				Assert.True(unit.GetComponent<Animation>().IsPlaying(clip));
			}
			Assert.True(World.RunUntil(() => unit.State == UnitStates.Idle, 5f));
			World.Frames(2);
			var animation = unit.GetComponent<Animation>();
			var animator = unit.GetComponent<Fury.Behaviors.Animator>();
			Assert.True(animation.IsPlaying("Idle"));

			animator.CrossFade("Sprint", 5, 1f);
			Host.Run(0.5f);
			animator.CrossFade("Idle", 4, 0f);
			// Sprint was crossfaded with priority 5 for 1; the Idle request at priority 4 half way
			// through does not replace it.
			Assert.True(animation.IsPlaying("Sprint"));
			Assert.Equal(AnimationStates.Custom, animator.CurrentState);
			Host.Run(0.6f);
			// After 1.1 in all, past Sprint's duration of 1, Idle plays again.
			Assert.True(animation.IsPlaying("Idle"));

			var enemy = World.Spawn(World.Worker, 1, unit.transform.position + new Vector3(1.5f, 0, 0));
			unit.Order(enemy);
			Assert.True(World.RunUntil(() => animation.IsPlaying("Attack"), 1f));
			// Attack and Death clips are set to ClampForever.
			Assert.Equal(WrapMode.ClampForever, animation["Attack"].wrapMode);

			unit.ModifyHealth(-1000, null, World.Sword);
			World.Frames(3);
			Assert.True(animation.IsPlaying("Death"));
			Assert.Equal(WrapMode.ClampForever, animation["Death"].wrapMode);
		}

		[Fact]
		public void ACustomAgentTypeMovesUnitsAndOtherTypesAreRefused()
		{
			var m = World.Play();
			m.NavMeshAgentType = typeof(string);
			// A type that does not implement INavMeshAgent is refused with a logged message, and
			// the UnityNavMeshAgent type stays.
			Assert.True(World.Logged("must implement Fury.INavMeshAgent"));
			Assert.Equal("UnityNavMeshAgent", m.NavMeshAgentType.Name);

			m.NavMeshAgentType = typeof(TeleportAgent);
			var unit = World.Spawn(World.Soldier, 0, Vector3.zero);
			Assert.NotNull(unit.GetComponent<TeleportAgent>());
			unit.Order(new Vector3(9, 0, 0));
			World.Frames(3);
			// With TeleportAgent the unit is at x 9 and Idle within three frames.
			Assert.Equal(9f, unit.transform.position.x);
			Assert.Equal(UnitStates.Idle, unit.State);
		}
	}
}
