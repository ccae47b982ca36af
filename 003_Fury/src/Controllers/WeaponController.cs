using Fury.Behaviors;
using UnityEngine;

namespace Fury.Controllers
{
	/// <summary>
	/// Attacks the unit's target: once it is in range and the cooldown is over, the server begins
	/// an attack; the hit lands after PreDelay and the attack ends PostDelay later.
	/// </summary>
	public sealed class WeaponController : Controller
	{
		private Unit Parent;

		/// <summary>
		/// Raised by Stop and Dispose, so that hits and attack ends scheduled before are dropped.
		/// </summary>
		private int Attack;

		private bool Attacking;

		private float CooldownLeft;

		public Database.Weapon Properties
		{
			get { return Parent.Properties.Weapon; }
		}

		public Unit Target { get; private set; }

		internal WeaponController(Unit unit)
		{
			Parent = unit;
		}

		internal void Start(Targetable target)
		{
			Target = target as Unit;
		}

		internal void Stop()
		{
			Target = null;
			Attacking = false;
			Attack++;
		}

		internal override void Update()
		{
			CooldownLeft -= Time.deltaTime;

			if (Target != null && Target.IsDestroyed)
			{
				Target = null;
			}

			if (Target == null || Attacking || CooldownLeft > 0f || !Network.isServer)
			{
				return;
			}

			float gap = Vector3.Distance(Parent.transform.position, Target.transform.position) - Parent.Radius - Target.Radius;
			if (gap <= Properties.Range)
			{
				// Counts as under way at once, since the attack itself comes back through an RPC.
				Attacking = true;
				Parent.Owner.BeginAttack(Parent, Manager.Empty);
			}
		}

		internal void BeginAttack()
		{
			Unit target = Target;
			if (target == null)
			{
				return;
			}

			int attack = ++Attack;
			Attacking = true;
			CooldownLeft = Properties.Cooldown;

			if (Parent.Animator != null)
			{
				Parent.Animator.ChangeState(AnimationStates.Attack, 50, Properties.PreDelay + Properties.PostDelay);
			}

			Properties.OnAttackBegin(Parent, target);

			MovementController mov = Parent.Controllers.MovementController;
			if (!Properties.Mobile && mov != null)
			{
				mov.Stop();
			}

			Timer.Add(Properties.PreDelay, () =>
			{
				if (attack == Attack && !target.IsDestroyed)
				{
					Properties.OnAttackComplete(Parent, target);
				}
			});

			Timer.Add(Properties.PreDelay + Properties.PostDelay, () =>
			{
				if (attack != Attack)
				{
					return;
				}

				Attacking = false;

				// A unit that stood still for the attack takes up the chase again.
				if (!Properties.Mobile && mov != null && Target != null)
				{
					mov.Start(Target, Properties.Range * 0.9f);
				}
			});
		}

		internal override void Dispose()
		{
			Stop();
		}
	}
}
