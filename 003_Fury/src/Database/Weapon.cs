/*
 * Serializable weapon definition with range, pre- and post-delay, cooldown, damage and a mobile
 * flag, exposed as read-only properties over internal fields. As a ChangeSource it passes itself
 * as the source of its damage: OnAttackComplete by default lowers the target's health by Damage,
 * and OnAttackBegin does nothing unless overridden.
 */
using System.Reflection;
using Fury.Behaviors;
using UnityEngine;

namespace Fury.Database
{
    public class Weapon : ChangeSource
    {
        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        internal float _Range = 0.5f;

        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        internal float _PreDelay = 0.25f;

        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        internal float _PostDelay = 0.25f;

        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        internal float _Cooldown = 1.0f;

        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        internal int _Damage = 10;

        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        internal bool _Mobile;

        public bool Mobile
        {
            get { return _Mobile; }
        }

        public float Range
        {
            get { return _Range; }
        }

        public float PreDelay
        {
            get { return _PreDelay; }
        }

        public float PostDelay
        {
            get { return _PostDelay; }
        }

        public float Cooldown
        {
            get { return _Cooldown; }
        }

        public int Damage
        {
            get { return _Damage; }
        }

        public virtual void OnAttackBegin(Behaviors.Unit attacker, Behaviors.Unit target)
        {
        }

        public virtual void OnAttackComplete(Behaviors.Unit attacker, Behaviors.Unit target)
        {
            // Damage 10 is sent as -10 with attacker as from; a null attacker becomes int.MinValue
            // inside Unit.ModifyHealth.
            target.ModifyHealth(-Damage, attacker, this);
        }
    }
}
