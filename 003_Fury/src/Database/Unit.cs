using System.Reflection;
using Fury.Behaviors;
using Fury.General;
using UnityEngine;

namespace Fury.Database
{
	/// <summary>
	/// Asset-side definition of a unit type: movement, health, generators, abilities and weapon.
	/// </summary>
	public class Unit : Targetable
	{
		[Obfuscation(Feature = "renaming", Exclude = true)]
		[SerializeField]
		private bool _RegisterForTriggers = true;
		public bool RegisterForTriggers
		{
			get
			{
				return _RegisterForTriggers;
			}
		}
		
		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private float _TurnRate = 360f;
		public float TurnRate
		{
			get
			{
				return _TurnRate;
			}
		}
		
		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private float _MoveRate = 5;
		public float MoveRate
		{
			get
			{
				return _MoveRate;
			}
		}

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private float _AccelRate = 20;
		public float AccelRate
		{
			get
			{
				return _AccelRate;
			}
		}

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private int _Health = 150;
		public int Health
		{
			get
			{
				return _Health;
			}
		}
		
		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private Generator[] _Generators = new Generator[0];
		public ReadOnlyList<Generator> Generators
		{
			get;
			private set;
		}
		
		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private Ability[] _Abilities = new Ability[0];
		public ReadOnlyList<Ability> Abilities
		{
			get;
			private set;
		}

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private Weapon _Weapon = null;
		public Weapon Weapon
		{
			get
			{
				return _Weapon;
			}
		}

		/// <summary>
		/// Handler that is called when a <see cref="Fury.Behaviors.Unit"/> of this type is created.
		/// </summary>
		public virtual void OnCreated(Fury.Behaviors.Unit created)
		{

		}

		/// <summary>
		/// Called when the associated <see cref="Fury.Behaviors.Unit"/> dies.
		/// By default, this removes the corpse's collider.
		/// </summary>
		public virtual void OnDead(Fury.Behaviors.Unit corpse, Fury.Behaviors.Unit killer)
		{
			Object.Destroy(corpse.GetComponent<Collider>());
		}

		/// <summary>
		/// Overrides of this method must call the base implementation,
		/// otherwise <see cref="Generators"/> and <see cref="Abilities"/> stay unset.
		/// </summary>
		protected virtual void OnEnable()
		{
			// Serialized arrays are rewrapped each time the asset is enabled, so the read-only
			// lists track what was edited in the inspector.
			this.Generators = new ReadOnlyList<Generator>(this._Generators, true);
			this.Abilities = new ReadOnlyList<Ability>(this._Abilities, true);
		}
	}
}
