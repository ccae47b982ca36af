namespace Fury
{
	public enum GameStates
	{
		Menu,
		Lobby,
		Loading,
		Playing
	}

	/// <summary>
	/// Who may fill a commander slot.
	/// </summary>
	public enum CommanderTypes
	{
		None,
		Player,
		AI,
		Both
	}

	/// <summary>
	/// A commander slot's position on the map; a map's slots take these in order.
	/// </summary>
	public enum CommanderIndices
	{
		One,
		Two,
		Three,
		Four,
		Five,
		Six,
		Seven,
		Eight
	}

	/// <summary>
	/// Destroyed comes first so that it is the default of a unit that was never initialized.
	/// </summary>
	public enum UnitStates
	{
		Destroyed,
		Initializing,
		Idle,
		MovingToPosition,
		MovingToTarget,
		AttackingUnit,
		CastingAbility
	}

	public enum AnimationStates
	{
		Move,
		Attack,
		Death,
		Custom
	}

	public enum OrderTypes
	{
		ToPosition,
		ToUnit,
		ToCast
	}

	/// <summary>
	/// Who may issue a queued RPC: the owner of the view, or only the server.
	/// </summary>
	public enum RPCPermissions
	{
		Owner,
		Server
	}

	public enum AbilityControllerStates
	{
		None,
		Queued
	}
}
