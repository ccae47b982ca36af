using System.Reflection;
using Fury.Behaviors;
using UnityEngine;

namespace Fury.Database
{
    /// <summary>
    /// Base for timed status effects. Behaviour is added by implementing the nested interfaces
    /// below.
    /// </summary>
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
        /// The returned object is the status tag, later passed to OnStatusRemoved and
        /// IPeriodic.OnUpdate.
        /// </summary>
        public virtual object OnStatusAdded(Unit target, Unit from)
        {
            return null;
        }

        public virtual void OnStatusRemoved(object tag, Unit target, Unit from)
        {
        }

        public interface IHealth
        {
            int GetModifier(Unit from, Unit target);
        }

        public interface IHealthChange
        {
            float GetModifier(Unit target, Unit changer, ChangeSource source, int baseAmount);
        }

        public interface IHealthChangeCaused
        {
            float GetModifier(Unit changer, Unit target, ChangeSource source, int baseAmount);
        }

        public interface IOrderable
        {
            bool IsOrderable(Unit from, Unit target);
        }
        
        public interface IPeriodic
        {
            float Period { get; }

            /// <summary>
            /// Returns the new tag that replaces the previous one for the next call.
            /// </summary>
            object OnUpdate(object tag, Unit unit, Unit from);
        }

        public interface ISpeed
        {
            float GetModifier(Unit from, Unit target);
        }

        public interface IStun
        {
            bool IsStunned(Unit from, Unit target);
        }
    }
}
