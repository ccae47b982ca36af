using Fury.Behaviors;
using Fury.General;
using UnityEngine;

namespace Fury.Controllers
{
	/// <summary>
	/// Keeps the statuses on a unit, runs down their durations and periodic effects, and works out
	/// the stun, order, health and speed flags from them.
	/// </summary>
	public sealed class StatusController : Controller
	{
		/// <summary>
		/// One status on the unit: who applied it, its tag and the time it has left.
		/// </summary>
		public sealed class Status
		{
			public Database.Status Properties { get; private set; }
			public Unit From { get; private set; }
			public object Tag { get; internal set; }
			public float TimeLeft { get; internal set; }
			internal float PeriodLeft;
			internal GameObject Effect;

			internal Status(Database.Status properties, Unit from)
			{
				Properties = properties;
				From = from;
			}
		}

		private Unit Parent;

		public ReadOnlyList<Status> Statuses { get; private set; }

		public bool IsStunned { get; private set; }

		public bool IsOrderable { get; private set; }

		public int ModifierHealth { get; private set; }

		/// <summary>
		/// Product of the ISpeed modifiers; the MovementController scales the move rate by it.
		/// </summary>
		internal float ModifierSpeed { get; private set; }

		internal StatusController(Unit unit)
		{
			Parent = unit;
			Statuses = new ReadOnlyList<Status>();
			IsOrderable = true;
			ModifierSpeed = 1f;
		}

		/// <summary>
		/// A status the unit already has restarts its duration instead of being added twice.
		/// </summary>
		internal void Add(Database.Status properties, Unit from)
		{
			Status status = Statuses.First(s => s.Properties == properties);
			if (status == null)
			{
				status = new Status(properties, from);
				status.Tag = properties.OnStatusAdded(Parent, from);

				if (properties is Database.Status.IPeriodic)
				{
					status.PeriodLeft = (properties as Database.Status.IPeriodic).Period;
				}

				if (properties.Effect != null)
				{
					status.Effect = Object.Instantiate(properties.Effect, Parent.transform.position, Parent.transform.rotation);
					status.Effect.transform.parent = Parent.transform;
				}

				Statuses.Add(status);
			}

			status.TimeLeft = properties.Duration;
		}

		internal void Remove(Database.Status properties)
		{
			Status status = Statuses.First(s => s.Properties == properties);
			if (status == null)
			{
				return;
			}

			Statuses.Remove(status);
			Object.Destroy(status.Effect);
			Manager.Instance.RelayStatusRemoved(properties, Parent, status.From, status.Tag);
			Update(false);
		}

		internal override void Update()
		{
			Update(true);
		}

		/// <summary>
		/// With timePasses, durations and periods run down by the frame's time; the flags are
		/// worked out again on every call.
		/// </summary>
		internal void Update(bool timePasses)
		{
			if (timePasses)
			{
				foreach (Status status in Statuses)
				{
					var periodic = status.Properties as Database.Status.IPeriodic;
					if (periodic != null)
					{
						status.PeriodLeft -= Time.deltaTime;
						if (status.PeriodLeft <= 0f)
						{
							status.PeriodLeft += periodic.Period;
							status.Tag = periodic.OnUpdate(status.Tag, Parent, status.From);
						}
					}

					status.TimeLeft -= Time.deltaTime;
					if (status.TimeLeft <= 0f)
					{
						Remove(status.Properties);
					}
				}
			}

			bool stunned = false, orderable = true;
			int health = 0;
			float speed = 1f;

			foreach (Status status in Statuses)
			{
				Database.Status p = status.Properties;

				if (p is Database.Status.IStun)
					stunned |= (p as Database.Status.IStun).IsStunned(status.From, Parent);
				if (p is Database.Status.IOrderable)
					orderable &= (p as Database.Status.IOrderable).IsOrderable(status.From, Parent);
				if (p is Database.Status.IHealth)
					health += (p as Database.Status.IHealth).GetModifier(status.From, Parent);
				if (p is Database.Status.ISpeed)
					speed *= (p as Database.Status.ISpeed).GetModifier(status.From, Parent);
			}

			IsStunned = stunned;
			IsOrderable = orderable;
			ModifierHealth = health;
			ModifierSpeed = speed;
		}

		internal override void Dispose()
		{
			foreach (Status status in Statuses)
			{
				Object.Destroy(status.Effect);
			}
		}
	}
}
