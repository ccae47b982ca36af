/*
 * Abstract base for status effects, with a serialized duration (4.0 by default) and an optional
 * effect GameObject. OnStatusAdded returns an object, null by default, while OnStatusRemoved and
 * IPeriodic.OnUpdate take an object tag, and OnUpdate returns one. The nested interfaces are
 * separate capabilities a subclass can implement to adjust health, health changes, orderability,
 * speed and stun.
 */
using System.Reflection;
using Fury.Behaviors;
using UnityEngine;

namespace Fury.Database
{
    public abstract class Status : ChangeSource
    {
        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        private float _Duration = 4.0f;

        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        private GameObject _Effect;

        public GameObject Effect
        {
            get { return _Effect; }
        }

        public float Duration
        {
            get { return _Duration; }
        }

        /// <summary>
        /// The base version does nothing and returns null; subclasses override it to act when the
        /// status is applied.
        /// </summary>
        public virtual object OnStatusAdded(Behaviors.Unit target, Behaviors.Unit from)
        {
            return null;
        }

        public virtual void OnStatusRemoved(object tag, Behaviors.Unit target, Behaviors.Unit from)
        {
        }

        public interface IHealth
        {
            int GetModifier(Behaviors.Unit from, Behaviors.Unit target);
        }

        /// <summary>
        /// Here the target comes first and the changer second, while IHealthChangeCaused takes them
        /// the other way round, so implementations must follow each signature's order.
        /// </summary>
        public interface IHealthChange
        {
            float GetModifier(Behaviors.Unit target, Behaviors.Unit changer, ChangeSource source, int baseAmount);
        }

        public interface IHealthChangeCaused
        {
            float GetModifier(Behaviors.Unit changer, Behaviors.Unit target, ChangeSource source, int baseAmount);
        }

        public interface IOrderable
        {
            bool IsOrderable(Behaviors.Unit from, Behaviors.Unit target);
        }
        
        public interface IPeriodic
        {
            float Period { get; }

            object OnUpdate(object tag, Behaviors.Unit unit, Behaviors.Unit from);
        }

        public interface ISpeed
        {
            float GetModifier(Behaviors.Unit from, Behaviors.Unit target);
        }

        public interface IStun
        {
            bool IsStunned(Behaviors.Unit from, Behaviors.Unit target);
        }
    }
}
