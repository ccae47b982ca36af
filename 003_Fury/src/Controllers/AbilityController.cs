/*
 * Holds at most one pending cast per unit. QueueCast checks the ability and stores it with its
 * target and point. Each Update measures how far the unit still has to go and, once within
 * CastRange, clears the queue, halts movement and calls the ability's OnUse. Stop and Dispose drop
 * the pending cast, while a stun only pauses it.
 */
using Fury.Behaviors;
using UnityEngine;

namespace Fury.Controllers
{
	/// <summary>
	/// Keeps one queued cast and runs it once the unit is within the ability's cast range.
	/// </summary>
	public sealed class AbilityController : Controller
	{
		private Unit Parent;

		private Database.Ability Ability;

		private Targetable Target;

		private Vector3 Position;

		public AbilityControllerStates State { get; private set; }

		internal AbilityController(Unit unit)
		{
			Parent = unit;
		}

		public bool CanCast(Database.Ability ability)
		{
			// A null ability returns false before either check; otherwise the unit's own ability
			// list and OnCheckUse must both agree.
			return ability != null && Parent.Properties.Abilities.Contains(ability) && ability.OnCheckUse(Parent);
		}

		internal bool QueueCast(Database.Ability ability, Targetable target, Vector3 position)
		{
			if (!CanCast(ability))
			{
				return false;
			}

			// A passing check replaces any queued cast, while a failing one leaves the old cast in
			// place.
			Ability = ability;
			Target = target;
			Position = position;
			State = AbilityControllerStates.Queued;
			return true;
		}

		internal void Stop()
		{
			Ability = null;
			Target = null;
			State = AbilityControllerStates.None;
		}

		internal override void Update()
		{
			StatusController sta = Parent.Controllers.StatusController;
			// A stun keeps the cast queued instead of dropping it.
			if (State == AbilityControllerStates.None || sta != null && sta.IsStunned)
			{
				return;
			}

			if (Target != null && Target.IsDestroyed)
			{
				Stop();
				return;
			}

			// For a target the gap runs edge to edge: centres 5 apart with radii 0.5 and 1 give
			// 3.5.
			float gap = Target == null
				? Vector3.Distance(Parent.transform.position, Position)
				: Vector3.Distance(Parent.transform.position, Target.transform.position) - Parent.Radius - Target.Radius;

			if (gap <= Ability.CastRange)
			{
				// Copied out before Stop clears the fields, so a cast that OnUse queues is not
				// wiped.
				Database.Ability ability = Ability;
				Targetable target = Target;
				Stop();

				MovementController mov = Parent.Controllers.MovementController;
				if (mov != null)
				{
					mov.Stop();
				}

				ability.OnUse(Parent, target, Position);
			}
		}

		internal override void Dispose()
		{
			Stop();
		}
	}
}
