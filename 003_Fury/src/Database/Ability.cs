using System.Reflection;
using UnityEngine;

namespace Fury.Database
{
	/// <summary>
	/// Definition of an ability that a unit type lists; a game's abilities override OnUse.
	/// </summary>
	public class Ability : ChangeSource
	{
		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private bool _RequiresTarget;

		[SerializeField]
		[Obfuscation(Feature = "renaming", Exclude = true)]
		private float _CastRange = 5f;

		public bool RequiresTarget
		{
			get { return _RequiresTarget; }
		}

		public float CastRange
		{
			get { return _CastRange; }
		}

		/// <summary>
		/// Whether the caster may use this ability now.
		/// </summary>
		public virtual bool OnCheckUse(Fury.Behaviors.Unit caster)
		{
			return true;
		}

		/// <summary>
		/// Whether the ability may be used on this target or position.
		/// </summary>
		public virtual bool OnCheckUseOnTarget(Fury.Behaviors.Unit caster, Fury.Behaviors.Targetable target, Vector3 position)
		{
			return true;
		}

		/// <summary>
		/// The cast's effect, run once the caster is in range; the target is null for a ground cast.
		/// </summary>
		public virtual void OnUse(Fury.Behaviors.Unit caster, Fury.Behaviors.Targetable target, Vector3 position)
		{

		}
	}
}
