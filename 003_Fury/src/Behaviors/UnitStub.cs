/*
 * Implements IUnit without any state of its own beyond identity. Each request becomes a call on
 * Manager.Instance or on the owning Commander, passing this stub's Identifier and Manager.Empty,
 * and null or no-op inputs return early.
 */
using Fury.General;
using UnityEngine;

namespace Fury.Behaviors
{
	internal class UnitStub : IUnit
	{
		public int Identifier { get; private set; }

		public Database.Unit Properties { get; private set; }

		public Commander Owner { get; private set; }

		internal UnitStub(int identifier, Database.Unit properties, Commander owner) {
			Owner = owner;
			Identifier = identifier;
			Properties = properties;
		}
		
		void IUnit.CreateTokenStack(Database.Token token, byte[] state)
		{
			if (token == null)
			{
				return;
			}

			// NewBodyID++ hands out the current ID as the new stack's identifier and advances the
			// counter for the next stack.
			Manager.Instance.CreateStack(Manager.Instance.NewBodyID++, Identifier, token, state, Manager.Empty);
		}
		void IUnit.RemoveTokenStack(Stack stack)
		{
			if (stack == null)
			{
				return;
			}

			Manager.Instance.RemoveStack(Identifier, stack.Identifier, Manager.Empty);
		}
		void IUnit.ModifyTokenStackState(Stack stack, byte index, byte val)
		{
			if (stack == null)
			{
				return;
			}

			Manager.Instance.ModifyStackState(Identifier, stack.Identifier, index, val, Manager.Empty);
		}

		void IUnit.AddStatus(Database.Status status, Unit from)
		{
			Manager.Instance.AddStatus(Identifier, from, status, Manager.Empty);
		}
		void IUnit.RemoveStatus(Database.Status status)
		{
			Manager.Instance.RemoveStatus(Identifier, status, Manager.Empty);
		}

		void IUnit.ModifyHealth(int amount, Unit from, Database.ChangeSource source)
		{
			if (source == null)
			{
				return;
			}

			// A missing source unit is sent as int.MinValue.
			Manager.Instance.ModifyHealth(Identifier, from == null ? int.MinValue : from.Identifier, amount, source, Manager.Empty);
		}

		void IUnit.ModifyEnergy(Database.Energy energy, int amount)
		{
			// A zero amount is skipped, since it would change nothing.
			if (energy == null || amount == 0)
			{
				return;
			}

			Manager.Instance.ModifyEnergy(Identifier, energy, amount, Manager.Empty);
		}

		void IUnit.ChangeOwner(CommanderIndices index)
		{
			// The loop does not stop at the first match, so every commander with this index
			// receives the change.
			foreach (var commander in Manager.Instance.Commanders)
			{
				if (commander.Index == index)
				{
					Manager.Instance.ChangeOwner(Identifier, commander, Manager.Empty);
				}
			}
		}

		void IUnit.Order(Vector3 position)
		{
			Owner.OrderToPosition(Identifier, position, Manager.Empty);
		}
		
		void IUnit.Order(Targetable target)
		{
			if (target == null) return;
			Owner.OrderToTarget(Identifier, target.Identifier, Manager.Empty);
		}

		void IUnit.Order(Database.Ability ability, Targetable target, Vector3 pos)
		{
			if (ability == null)
			{
				return;
			}

			Owner.OrderToCast(ability, Identifier, target == null ? int.MinValue : target.Identifier, pos, Manager.Empty);
		}

		/// <summary>
		/// Hashing by Identifier makes stubs for the same unit hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return Identifier;
		}
	}
}
