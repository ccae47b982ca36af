/*
 * Holds one token stack: its identifier, the owning entity, the token, and a byte list of
 * per-stack state values built from the given array.
 */
using System;
using UnityEngine;
using Fury.Database;
using Fury.General;

namespace Fury.Behaviors
{
	[Serializable]
	public class Stack
	{
		public int Identifier { get; private set; }
		public Token Token { get; private set; }
		public ReadOnlyList<byte> States { get; private set; }
		public IEntity Owner { get; private set; }

		internal Stack(int stackID, IEntity owner, Token token, byte[] state) {
			Owner = owner;
			Identifier = stackID;
			Token = token;
			States = new ReadOnlyList<byte>(state, true);
		}
	}
}
