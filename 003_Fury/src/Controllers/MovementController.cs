using Fury.Behaviors;
using UnityEngine;

namespace Fury.Controllers
{
	/// <summary>
	/// Moves a unit through the agent component named by Manager.NavMeshAgentType, either to a
	/// position or after a target.
	/// </summary>
	public sealed class MovementController : Controller
	{
		private Unit Parent;

		private INavMeshAgent Agent;

		/// <summary>
		/// How close the current order has to get: to the position, or between the edges of the
		/// unit and its target.
		/// </summary>
		private float Distance;

		public Targetable TargetUnit { get; private set; }

		public Vector3? TargetPosition { get; private set; }

		public Vector3 Velocity
		{
			get { return Agent == null || Agent.isDestroyed ? Vector3.zero : Agent.velocity; }
		}

		internal MovementController(Unit unit)
		{
			Parent = unit;
		}

		internal override void Initialize()
		{
			Agent = (INavMeshAgent)Parent.gameObject.AddComponent(Manager.Instance.NavMeshAgentType);
			Agent.radius = Parent.Properties.Radius;
			Agent.speed = Parent.Properties.MoveRate;
			Agent.acceleration = Parent.Properties.AccelRate;
			Agent.angularSpeed = Parent.Properties.TurnRate;
		}

		internal override void Update()
		{
			if (Agent == null || Agent.isDestroyed)
			{
				return;
			}

			StatusController status = Parent.Controllers.StatusController;
			Agent.speed = Parent.Properties.MoveRate * (status == null ? 1f : status.ModifierSpeed);

			if (TargetUnit != null)
			{
				if (TargetUnit.IsDestroyed)
				{
					Stop();
					return;
				}

				Vector3 target = TargetUnit.transform.position;
				float gap = Vector3.Distance(Parent.transform.position, target) - Parent.Radius - TargetUnit.Radius;

				// Holds while close enough, and heads for wherever the target is now otherwise.
				if (gap <= Distance)
				{
					Agent.Stop();
				}
				else
				{
					Agent.SetDestination(target);
				}
			}
			else if (TargetPosition.HasValue)
			{
				if (Vector3.Distance(Parent.transform.position, TargetPosition.Value) <= Distance)
				{
					Stop();
				}
			}
		}

		internal void Start(Vector3 position, float distance)
		{
			TargetUnit = null;
			TargetPosition = position;
			Distance = distance;

			if (Agent != null && !Agent.isDestroyed)
			{
				Agent.SetDestination(position);
			}
		}

		internal void Start(Targetable target, float distance)
		{
			TargetUnit = target;
			TargetPosition = null;
			Distance = distance;
		}

		internal void Stop()
		{
			TargetUnit = null;
			TargetPosition = null;

			if (Agent != null && !Agent.isDestroyed)
			{
				Agent.Stop();
			}
		}

		internal override void Dispose()
		{
			if (Agent != null && !Agent.isDestroyed)
			{
				Agent.Destroy();
			}
		}
	}
}
