using Fury.Behaviors;

namespace Fury
{
	/// <summary>
	/// A deposit as handed out by Manager.CreateDeposit.
	/// </summary>
	public interface IDeposit
	{
		int Identifier { get; }

		Database.Deposit Properties { get; }

		void CreateTokenStack(Database.Token token, byte[] state);

		void RemoveTokenStack(Stack stack);

		void ModifyTokenStackState(Stack stack, byte index, byte val);
	}
}
