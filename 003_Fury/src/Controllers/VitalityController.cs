/*
 * Tracks a unit's health, kept within 0 to MaxHealth. MaxHealth is the unit's base Health plus the
 * status controller's modifier, never below 1. It also keeps one Generator per Energy type listed
 * in the unit properties, each with an amount held within 0 to Capacity that Update refills by
 * RegenAmount every RegenPeriod. LastAttacker and LastHealer are set from inside the assembly.
 */
using System;
using Fury.Behaviors;

namespace Fury.Controllers
{
    public class VitalityController : Controller
    {
        public class Generator
        {
            private int _Amount;

            public float Cooldown { get; internal set; }

            public int Amount
            {
                get { return _Amount; }
                internal set
                {
                    _Amount = value;
                    // Clamped on every set: with Capacity 100, adding 20 to an Amount of 90 stores
                    // 100, and negative results store 0.
                    _Amount = Math.Max(Math.Min(_Amount, Properties.Capacity), 0);
                }
            }

            public Database.Generator Properties { get; private set; }

            public float AmountPercentage
            {
                get { return (float)_Amount / Properties.Capacity; }
            }

            internal Generator(Database.Generator properties)
            {
                // Properties must be assigned first because the Amount setter reads
                // Properties.Capacity; each generator starts full.
                Properties = properties;
                Amount = Properties.Capacity;
            }
        }

        private Unit Parent;

        private int _Health;

        public General.ReadOnlyDictionary<Database.Energy, Generator> Generators { get; private set; }

        public int Health
        {
            // Clamped again on read because MaxHealth follows status modifiers: with base 100, a
            // +50 modifier and health 150, losing the modifier makes this read 100 while _Health
            // still holds 150.
            get { return UnityEngine.Mathf.Clamp(_Health, 0, MaxHealth); }
            set { _Health = UnityEngine.Mathf.Clamp(value, 0, MaxHealth); }
        }

        public float HealthPercentage
        {
            // Uses the clamped Health, so this stays within 0..1 when MaxHealth has fallen since
            // the last set.
            get { return (float)Health / MaxHealth; }
        }

        public int MaxHealth
        {
            get
            {
                StatusController status = Parent.Controllers.StatusController;
                int combined = Parent.Properties.Health;

                if (status != null)
                {
                    combined += status.ModifierHealth;
                }

                // The floor of 1 keeps HealthPercentage from dividing by zero when modifiers push
                // the total to zero or below.
                return Math.Max(1, combined);
            }
        }

        public Unit LastAttacker { get; internal set; }
        public Unit LastHealer { get; internal set; }

        internal VitalityController(Unit unit)
        {
            Parent = unit;
            // MaxHealth reads Parent.Controllers and Parent.Properties, so both must already be
            // set on the unit; the unit starts at full health.
            Health = MaxHealth;
            Generators = new General.ReadOnlyDictionary<Database.Energy, Generator>();

            foreach (Database.Generator gen in Parent.Properties.Generators)
            {
                // When several generators share an Energy, only the first one listed is kept.
                if (!Generators.ContainsKey(gen.Energy))
                {
                    Generators.Add(gen.Energy, new Generator(gen));
                }
            }
        }

        /// <summary>
        /// An energy with no generator counts as unavailable, so the result is false even when amt
        /// is 0.
        /// </summary>
        public bool HasEnergy(Database.Energy energy, int amt)
        {
            Generator gen;

            if (Generators.TryGetValue(energy, out gen))
            {   
                if (gen.Amount >= amt)
                {
                    return true;
                }
            }

            return false;
        }

        internal override void Update()
        {
            foreach (Generator generator in Generators)
            {
                // Cooldown starts at 0, so the first frame refills at once; after that, with
                // RegenPeriod 1 and 0.3 s frames it goes 1.0, 0.7, 0.4, 0.1, -0.2 and refills on
                // the fourth frame. There is at most one refill per frame, however long the frame.
                generator.Cooldown -= UnityEngine.Time.deltaTime;

                if (generator.Cooldown < 0.0f)
                {
                    generator.Amount += generator.Properties.RegenAmount;
                    generator.Cooldown = generator.Properties.RegenPeriod;
                }
            }
        }
    }
}
