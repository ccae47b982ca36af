using Fury.Controllers;

namespace Fury
{
	/// <summary>
	/// Anything the Manager can find by identifier: commanders, units and deposits.
	/// </summary>
	public interface IEntity
	{
		int Identifier { get; }

		ControllerCollection Controllers { get; }
	}
}
