using System;
using UnityEngine;
using Fury.Controllers;
using Fury.Database;
using Fury.General;

namespace Fury.Behaviors
{
	public abstract partial class Targetable
	{
		/// <summary>
		/// Not serialized, so a new or reloaded instance starts in its default state.
		/// </summary>
		[NonSerialized]
		UnitStates _State;
		public abstract float Radius { get; }
		
		public int Identifier { get; protected set; }
		public ControllerCollection Controllers { get; protected set; }
		public UnitStates State { get { return _State; } protected set { _State = value; } }
		/// <summary>
		/// When set, the editor snaps the object down onto the nearest static surface.
		/// </summary>
		public bool IsClampedToSurface = true;

		/// <summary>
		/// Used to store arbitrary data on a game object. It is HIGHLY suggested that you use a
		/// more formal component when needing special data.
		/// </summary>
		public object UserTag { get; set; }

		/// <summary>
		/// Set once the entity is killed; callers skip it even before it leaves the game.
		/// </summary>
		public bool IsDestroyed { get; internal set; }

		internal Targetable()
		{
		}

		/// <summary>
		/// Called when the instance has not been destroyed, this specifies whether or
		/// not this instance is on the other commander's team, or neutral.
		/// </summary>
		public abstract bool IsTeamOrNeutral(Commander other);

		/// <summary>
		/// Upon being called this method will cause the IsDestroyed field to be marked as true,
		/// then after a brief delay will remove this instance from the manager.
		/// <para>By calling this method you cause a game message to be sent throughout the network that will
		/// destroy the instance.</para>
		/// </summary>
		public abstract void Kill();
	}
}
