/*
 * Represents one player or AI commander in a networked match: Initialize sets its index, team and
 * controllers, Update marks it loaded after a level loads, and the RPC methods carry index, team
 * and unit orders. Each RPC checks its precondition, then hands a callback to QueuedRPC.Queue with
 * a permission level, so the actual state change happens inside that callback. Public helpers such
 * as SetTeam and OrderGroupToPosition call these RPCs locally with Manager.Empty. When no
 * commander is left unloaded, Manager.Instance.Startup runs.
 */
using System.Reflection;
using Fury.Controllers;
using Fury.General;
using UnityEngine;

namespace Fury.Behaviors
{
	[RequireComponent(typeof(NetworkView))]
	[AddComponentMenu("Fury/Commander (Internal)")]
	public sealed class Commander : MonoBehaviour, IEntity
	{
		public int Identifier { get; private set; }
		public ControllerCollection Controllers { get; private set; }
		public bool IsLocal { get; internal set; }
		public bool IsLoaded { get; private set; }
		public bool IsAI { get; private set; }
		public CommanderIndices Index { get; private set; }
		public int Team { get; private set; }
		public ReadOnlyDictionary<int, Unit> Units { get; private set; }

		/// <summary>
		/// Starts far below zero, so adding frame times can never push it past zero before
		/// OnLevelWasLoaded resets it to 0; after that it counts seconds since the level loaded.
		/// </summary>
		internal double GameTime = float.MinValue;

		/// <summary>
		/// Must run before Units or Controllers are read. Identifier starts out equal to the index,
		/// and the tag bytes go into a new TagController.
		/// </summary>
		internal void Initialize(CommanderIndices idx, bool local, bool isAI, int team, byte[] tag)
		{
			Units = new ReadOnlyDictionary<int, Unit>();
			Index = idx;
			IsLocal = local;
			IsAI = isAI;
			Team = team;

			Identifier = (int)idx;
			Controllers = new ControllerCollection();
			Controllers.Add(new TagController(tag));
			Controllers.Add(new TokenController());
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private void Awake()
		{
			// With the view observing this and synchronization off, it sends no per-frame state,
			// so changes travel only through the RPCs below.
			GetComponent<NetworkView>().observed = this;
			GetComponent<NetworkView>().stateSynchronization = NetworkStateSynchronization.Off;
		}

		/// <remarks>Used by Unity.</remarks>
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private void Update()
		{
			GameTime += Time.deltaTime;

			// Only the copy whose view is owned by the local player announces loading, and only
			// once, after GameTime has passed zero.
			if (GameTime > 0d && !IsLoaded)
			{
				if (GetComponent<NetworkView>().viewID.owner == Network.player)
				{
					SetLoaded(Manager.Empty);
				}
			}
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		private void OnLevelWasLoaded(int level)
		{
			this.GameTime = 0d;
		}

		/// <summary>
		/// Example: two owned units of radius 1 at x=0 and x=4 give a centroid at x=2. One is
		/// placed at the centroid, and the other sweeps inward until it touches it at x=4. Ordered
		/// to (10,0,10), they get (10,0,10) and (12,0,10).
		/// </summary>
		public bool OrderGroupToPosition(System.Collections.Generic.IEnumerable<Unit> group, Vector3 position)
		{
			if (group == null)
			{
				return false;
			}

			var units = new System.Collections.Generic.List<Unit>();

			var center = Vector3.zero;

			foreach (var unit in group)
			{
				// Units owned by other commanders, or without Properties, are left out. If none
				// remain, no order is sent.
				if (unit.Owner == this && unit.Properties != null)
				{
					units.Add(unit);
					center += unit.gameObject.transform.position;
				}
			}

			if (units.Count == 0)
			{
				return false;
			}
			
			center /= units.Count;
			
			// Sorting nearest-first lets the units closest to the centroid claim the middle, and
			// later units pack around them.
			units.Sort(delegate(Unit a, Unit b){
				if (a == b) return 0;
				
				float ad, bd;
				ad = (a.gameObject.transform.position - center).sqrMagnitude;
				bd = (b.gameObject.transform.position - center).sqrMagnitude;
				
				return System.Math.Sign(ad - bd);
			});
			
				var bounds = new System.Collections.Generic.List<BoundingCircle>();

				bounds.Add(new BoundingCircle(new Vector2(center.x, center.z), units[0].Properties.Radius, units[0]));

				for (int i = 1; i < units.Count; i++)
				{
					var unit = units[i];
					// Each later unit starts 1000 units out along its bearing from the centroid
					// and sweeps inward, stopping at its first contact with an already placed
					// circle. A unit exactly at the centroid has a zero bearing, so it stays
					// there.
					var loc = center + (unit.gameObject.transform.position - center).normalized * 1000f;

					Vector2 spot = BoundingCircle.SweepSphere(
						new Vector2(loc.x, loc.z),
						new Vector2(center.x, center.z),
						unit.Properties.Radius,
						bounds);

					bounds.Add(new BoundingCircle(spot, unit.Properties.Radius, unit));
				}

				foreach (var circle in bounds)
				{
					// Each spot is shifted by position minus the centroid, so the group keeps its
					// shape. Height comes out as position.y.
					this.OrderToPosition((int)(circle.Tag as Unit), new Vector3(circle.Position.x, center.y, circle.Position.y) + (position - center), Manager.Empty);
				}

				return true;
		}

		public bool IsTeam(Commander cmdr)
		{
			return cmdr.Team == Team;
		}

		public int FindUnits(Vector3 position, float distance, System.Collections.Generic.IList<Unit> units)
		{
			foreach (var unit in this.Units)
			{
				if (!unit.IsDestroyed)
				{
					// Distance is measured to the unit's edge. For example, a unit of radius 1
					// whose centre is 5.5 away counts for distance 5.
					if ((unit.transform.position - position).magnitude - unit.Properties.Radius < distance)
					{
						units.Add(unit);
					}
				}
			}

			// This is the list's total count, including any entries it held before the call.
			return units.Count;
		}

		public void SetTag(byte[] tag)
		{
			Manager.Instance.SetTag(Identifier, tag, Manager.Empty);
		}

		[RPC]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private void SetLoaded(NetworkMessageInfo info)
		{
			QueuedRPC.Queue(GetComponent<NetworkView>(), "SetLoaded", info, RPCPermissions.Owner, () =>
			{
				if (!IsLoaded)
				{
					IsLoaded = true;
					// Startup runs in the callback of whichever commander finishes loading when
					// the search finds no unloaded commander left.
					bool startup = Manager.Instance.Commanders.First(c => !c.IsLoaded) == null;
					
					if (startup)
					{
						Manager.Instance.Startup();
					}
				}
			});
		}

		public void SetIndex(CommanderIndices newIndex)
		{
			_SetIndex((int)newIndex, Manager.Empty);
		}
		
		[RPC]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private void _SetIndex(int index, NetworkMessageInfo info)
		{
			// An index already held by any commander, this one included, is refused before
			// anything is queued.
			bool indexFree = Manager.Instance.Commanders.First(c => (int)c.Index == index) == null;

			if (!indexFree)
			{
				return;
			}

			QueuedRPC.Queue(GetComponent<NetworkView>(), "_SetIndex", info, RPCPermissions.Owner, () =>
			{
				Index = (CommanderIndices)index;
				// Identifier follows the index, as it does in Initialize.
				Identifier = index;
			}, index);
		}

		public void SetTeam(int newTeam)
		{
			_SetTeam(newTeam, Manager.Empty);
		}

		[RPC]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private void _SetTeam(int team, NetworkMessageInfo info)
		{
			// Verify that this commander is allowed to change teams
			var data = Manager.Instance.Map.Commanders.First(c => c.DefaultIndex == this.Index);

			// Teams stay fixed when the map's entry for this commander's index locks them.
			if (data.LockedTeams)
			{
				return;
			}

			QueuedRPC.Queue(GetComponent<NetworkView>(), "_SetTeam", info, RPCPermissions.Owner, () =>
			{
				Team = team;
			}, team);
		}

		[RPC]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		internal void BeginAttack(int id, NetworkMessageInfo info)
		{
			if (Manager.Instance.GameState != GameStates.Playing)
			{
				return;
			}

			// The unit is looked up before queueing, and the callback captures it. This order
			// alone uses server permission.
			var unit = Units[id];
			
			if (unit == null)
			{
				return;
			}

			QueuedRPC.Queue(GetComponent<NetworkView>(), "BeginAttack", info, RPCPermissions.Server, () =>
			{
				unit.Controllers.WeaponController.BeginAttack();
			}, id);
		}

		[RPC]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		internal void OrderToPosition(int unitId, Vector3 position, NetworkMessageInfo info)
		{
			if (Manager.Instance.GameState != GameStates.Playing)
			{
				return;
			}

			QueuedRPC.Queue(GetComponent<NetworkView>(), "OrderToPosition", info, RPCPermissions.Owner, () =>
			{
				// The unit is looked up when the callback runs, and a missing unit drops the order
				// silently.
				var unit = Manager.Instance.Find<Behaviors.Unit>(unitId);

				if (unit != null)
				{
					unit._Order(position);
					Manager.Instance.RelayOrderGiven(unit, OrderTypes.ToPosition);
				}
			}, unitId, position);
		}

		[RPC]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		internal void OrderToTarget(int unitId, int targetID, NetworkMessageInfo info)
		{
			if (Manager.Instance.GameState != GameStates.Playing)
			{
				return;
			}

			QueuedRPC.Queue(GetComponent<NetworkView>(), "OrderToTarget", info, RPCPermissions.Owner, () =>
			{
				var unit = Manager.Instance.Find<Behaviors.Unit>(unitId);
				var target = Manager.Instance.Find<Behaviors.Targetable>(targetID);

				if (unit == null || target == null)
				{
					return;
				}

				unit._Order(target);

				Manager.Instance.RelayOrderGiven(unit, OrderTypes.ToUnit);
			}, unitId, targetID);
		}

		[Obfuscation(Feature = "renaming", Exclude = true)]
		[RPC]
		internal void OrderToCast(int abilityId, int casterId, int targetId, Vector3 position, NetworkMessageInfo info)
		{
			if (Manager.Instance.GameState != GameStates.Playing)
			{
				return;
			}

			QueuedRPC.Queue(GetComponent<NetworkView>(), "OrderToCast", info, RPCPermissions.Owner, () =>
			{
				var caster = Manager.Instance.Find<Behaviors.Unit>(casterId);
				var target = Manager.Instance.Find<Behaviors.Targetable>(targetId);

				if (caster == null)
				{
					return;
				}

				Database.Ability ability = null;

				// The scan does not stop at a match, so with duplicate definition IDs the last one
				// wins.
				for (int i = 0; i < caster.Properties.Abilities.Count; i++)
				{
					if (caster.Properties.Abilities[i].DefinitionID == abilityId)
					{
						ability = caster.Properties.Abilities[i];
					}
				}

				if (ability == null)
				{
					return;
				}

				if (ability.RequiresTarget && target == null)
				{
					return;
				}

				// OnCheckUse is evaluated only when OnCheckUseOnTarget passes.
				if (ability.OnCheckUseOnTarget(caster, target, position) == false || ability.OnCheckUse(caster) == false)
				{
					return;
				}

				caster._Order(ability, target, position);

				Manager.Instance.RelayOrderGiven(caster, OrderTypes.ToCast);
			}, abilityId, casterId, targetId, position);
		}

		/// <summary>
		/// Null converts to int.MinValue, the same value UnitStub sends when no target or source
		/// unit exists.
		/// </summary>
		public static implicit operator int(Commander cmdr)
		{
			if (cmdr == null)
			{
				return int.MinValue;
			}

			return cmdr.Identifier;
		}
	}
}
