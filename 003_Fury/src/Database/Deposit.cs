namespace Fury.Database
{
	/// <summary>
	/// Design-time data of a deposit type; override the hooks to extend it.
	/// </summary>
	public class Deposit : Targetable
	{
		/// <summary>
		/// Called when a <see cref="Fury.Behaviors.Deposit"/> of this type is created.
		/// </summary>
		public virtual void OnCreated(Fury.Behaviors.Deposit created)
		{

		}

		/// <summary>
		/// Called when a <see cref="Fury.Behaviors.Deposit"/> of this type is removed.
		/// </summary>
		public virtual void OnRemoved(Fury.Behaviors.Deposit removed)
		{

		}
	}
}
