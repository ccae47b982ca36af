using System.Reflection;
using UnityEngine;

namespace Fury.Database
{
	/// <summary>
	/// Serialized energy pool of a unit type: capacity and how much comes back how often.
	/// </summary>
	[System.Serializable]
	public sealed class Generator
	{
		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private Energy _Energy;

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private int _Capacity = 100;

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private int _RegenAmount = 1;

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private float _RegenPeriod = 1f;

		public Energy Energy
		{
			get { return _Energy; }
		}

		public int Capacity
		{
			get { return _Capacity; }
		}

		public int RegenAmount
		{
			get { return _RegenAmount; }
		}

		public float RegenPeriod
		{
			get { return _RegenPeriod; }
		}
	}
}
