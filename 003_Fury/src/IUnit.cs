using Fury.Behaviors;
using UnityEngine;

namespace Fury
{
	/// <summary>
	/// A unit as handed out by Manager.CreateUnit; every call goes through the Manager by the
	/// unit's identifier.
	/// </summary>
	public interface IUnit
	{
		int Identifier { get; }

		Database.Unit Properties { get; }

		Commander Owner { get; }

		void CreateTokenStack(Database.Token token, byte[] state);

		void RemoveTokenStack(Stack stack);

		void ModifyTokenStackState(Stack stack, byte index, byte val);

		void AddStatus(Database.Status status, Unit from);

		void RemoveStatus(Database.Status status);

		void ModifyHealth(int amount, Unit from, Database.ChangeSource source);

		void ModifyEnergy(Database.Energy energy, int amount);

		void ChangeOwner(CommanderIndices index);

		void Order(Vector3 position);

		void Order(Targetable target);

		void Order(Database.Ability ability, Targetable target, Vector3 pos);
	}
}
