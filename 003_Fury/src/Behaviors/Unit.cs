/*
 * A Unity component for a game unit that belongs to a Commander and is built from Database.Unit
 * properties. Initialize sets the owner, id and properties, builds the controller collection and
 * marks the unit Initializing. The next Update fetches the Animator, sets up the collider,
 * initializes the controllers, becomes Idle and reports the unit to the Manager. Every later
 * Update runs the controllers and derives State from them. Public methods such as AddStatus,
 * ModifyHealth and Order route requests through Manager.Instance or the Owner, while the internal
 * _Order overloads act on the controllers directly.
 */
using System;
using System.Reflection;
using Fury.Controllers;
using UnityEngine;

namespace Fury.Behaviors
{
    [AddComponentMenu("Fury/Unit")]
    [ExecuteInEditMode]
    public sealed class Unit : Targetable, IUnit
    {
        [SerializeField, Obfuscation(Feature = "renaming", Exclude = true)]
        internal CommanderIndices DefaultOwner;

        [SerializeField, Obfuscation(Feature = "renaming", Exclude = true)]
        internal Database.Unit _Properties;

        [NonSerialized]
        private Commander _Owner;

        [NonSerialized]
        private Animator _Animator;

        public Commander Owner
        {
            get { return _Owner; }
            internal set { _Owner = value; }
        }

        public Animator Animator
        {
            get { return _Animator; }
            // Setting the animator also points its Parent back at this unit; a null value is
            // stored without that link.
            private set
            {
                _Animator = value;

                if (_Animator != null)
                {
                    _Animator.Parent = this;
                }
            }
        }

        public Database.Unit Properties
        {
            get { return _Properties; }
        }

        public override float Radius
        {
            get { return Properties.Radius; }
        }

        /// <summary>
        /// Must run before the unit's first Update, because the Initializing branch there uses
        /// Properties and Controllers without null checks.
        /// </summary>
        internal void Initialize(Database.Unit properties, Commander commander, int id, byte[] tag)
        {
            Owner = commander;
            Identifier = id;

            _Properties = properties;
            Controllers = new ControllerCollection();
            Controllers.Add(new TagController(tag));
            Controllers.Add(new TokenController());
            // Added before VitalityController, whose constructor sets Health from MaxHealth, which
            // reads the status controller through Parent.Controllers.
            Controllers.Add(new StatusController(this));
            Controllers.Add(new AbilityController(this));
            Controllers.Add(new VitalityController(this));
            Controllers.Add(new MovementController(this));

            // WeaponController is added only for units with a weapon, so the code below checks it
            // for null.
            if (Properties.Weapon != null)
            {
                Controllers.Add(new WeaponController(this));
            }

            // Update completes setup on its next call while State is Initializing.
            State = UnitStates.Initializing;
        }

        [Obfuscation(Feature = "renaming", Exclude = true)]
        private void Start()
        {
            CheckUnique();
        }

        [Obfuscation(Feature = "renaming", Exclude = true)]
        private void Update()
        {
            // Destroyed units skip controller updates and state derivation; only the collider
            // check, skipped when Properties is null, and the clamp check still run.
            if (State == UnitStates.Destroyed)
            {
                if (Properties != null)
                {
                    CheckCollider(Properties.Radius, Properties.Height);
                }

                CheckClamp();
                return;
            }

            // One-time setup: controllers initialize after the Animator is fetched and the
            // collider is checked, and RelayUnitCreated fires only after State has become Idle.
            if (State == UnitStates.Initializing)
            {
                Animator = GetComponent<Animator>();
                CheckCollider(Properties.Radius, Properties.Height);

                foreach (Controller controller in Controllers)
                {
                    controller.Initialize();
                }

                State = UnitStates.Idle;
                Manager.Instance.RelayUnitCreated(this);
            }

            foreach (Controller controller in Controllers)
            {
                controller.Update();
            }

            MovementController mov = Controllers.MovementController;
            AbilityController abi = Controllers.AbilityController;
            WeaponController wea = Controllers.WeaponController;
            StatusController sta = Controllers.StatusController;

            // A stunned unit has its ability, weapon and movement stopped through _Order() on
            // every frame it stays stunned, before the state is derived.
            if (sta != null && sta.IsStunned)
            {
                _Order();
            }

            // State is rebuilt from scratch each frame and later checks override earlier ones, so
            // casting beats attacking, attacking beats moving and moving beats Idle; a unit moving
            // to a target it is also attacking ends as AttackingUnit.
            State = UnitStates.Idle;

            if (mov != null)
            {
                if (mov.TargetUnit != null)
                {
                    State = UnitStates.MovingToTarget;
                }
                else if (mov.TargetPosition.HasValue)
                {
                    State = UnitStates.MovingToPosition;
                }
            }

            if (wea != null && wea.Target != null)
            {
                State = UnitStates.AttackingUnit;
            }

            if (abi != null && abi.State != AbilityControllerStates.None)
            {
                State = UnitStates.CastingAbility;
            }

            // Runs every frame a movement controller exists, whatever state was derived above.
            if (mov != null && Animator != null)
            {
                Animator.ChangeState(AnimationStates.Move, 1, 0.0f);
            }
        }

        [Obfuscation(Feature = "renaming", Exclude = true)]
        private void OnTriggerEnter(Collider other)
        {
            // Only units whose properties set RegisterForTriggers pass trigger entries to the
            // Manager.
            if (Properties.RegisterForTriggers)
            {
                Manager.Instance.RelayOnTriggerEnter(this, other);
            }
        }

        public void AddStatus(Database.Status status, Unit from)
        {
            Manager.Instance.AddStatus(this, from, status, Manager.Empty);
        }

        public void RemoveStatus(Database.Status status)
        {
            Manager.Instance.RemoveStatus(this, status, Manager.Empty);
        }

        /// <summary>
        /// A null source drops the change entirely; a null from is sent as int.MinValue instead of
        /// an identifier, the same value Order uses for a missing cast target.
        /// </summary>
        public void ModifyHealth(int amount, Unit from, Database.ChangeSource source)
        {
            if (source == null)
            {
                return;
            }

            Manager.Instance.ModifyHealth(this, from == null ? int.MinValue : from.Identifier, amount, source, Manager.Empty);
        }

        /// <summary>
        /// A null energy or a zero amount makes no call.
        /// </summary>
        public void ModifyEnergy(Database.Energy energy, int amount)
        {
            if (energy == null || amount == 0)
            {
                return;
            }

            Manager.Instance.ModifyEnergy(this, energy, amount, Manager.Empty);
        }

        /// <summary>
        /// Calls ChangeOwner once for each commander whose Index matches; with no match nothing
        /// happens.
        /// </summary>
        public void ChangeOwner(CommanderIndices index)
        {
            foreach (Commander commander in Manager.Instance.Commanders)
            {
                if (commander.Index == index)
                {
                    Manager.Instance.ChangeOwner(this, commander, Manager.Empty);
                }
            }
        }

        /// <summary>
        /// Orders are handed to the owning Commander rather than applied to the controllers here.
        /// </summary>
        public void Order(Vector3 position)
        {
            Owner.OrderToPosition(this, position, Manager.Empty);
        }

        public void Order(Targetable target)
        {
            if (target == null)
            {
                return;
            }

            Owner.OrderToTarget(this, target.Identifier, Manager.Empty);
        }

        public void Order(Database.Ability ability, Targetable target, Vector3 pos)
        {
            if (ability == null)
            {
                return;
            }

            Owner.OrderToCast(ability, this, target == null ? int.MinValue : target.Identifier, pos, Manager.Empty);
        }

        public override void Kill()
        {
            Manager.Instance.KillUnit(this, Manager.Empty);
        }

        /// <summary>
        /// Compares team values only; this override has no separate neutral case.
        /// </summary>
        public override bool IsTeamOrNeutral(Commander other)
        {
            return Owner.Team == other.Team;
        }

        /// <summary>
        /// Stops each existing ability, weapon and movement controller and sets the animator's Move
        /// state. Each order overload calls this first, so a new order replaces the previous one
        /// instead of adding to it.
        /// </summary>
        internal void _Order()
        {
            AbilityController abi = Controllers.AbilityController;
            WeaponController wea = Controllers.WeaponController;
            MovementController mov = Controllers.MovementController;

            if (abi != null)
            {
                abi.Stop();
            }

            if (wea != null)
            {
                wea.Stop();
            }

            if (mov != null)
            {
                mov.Stop();
            }

            if (Animator != null)
            {
                Animator.ChangeState(AnimationStates.Move, 11, 0.01f);
            }
        }

        internal void _Order(Vector3 position)
        {
            StatusController status = Controllers.StatusController;

            // && binds tighter than ||, so a destroyed unit always ignores the order, while the
            // orderable check applies only when a status controller exists.
            if (IsDestroyed || status != null && !status.IsOrderable)
            {
                return;
            }

            MovementController moveController = Controllers.MovementController;
            _Order();

            if (moveController != null)
            {
                moveController.Start(position, 0.0f);

                if (Animator != null)
                {
                    Animator.ChangeState(AnimationStates.Move, 11, 0.01f);
                }
            }
        }

        internal void _Order(Targetable focusUnit)
        {
            StatusController status = Controllers.StatusController;

            if (IsDestroyed || status != null && !status.IsOrderable)
            {
                return;
            }

            MovementController moveController = Controllers.MovementController;
            WeaponController weaponController = Controllers.WeaponController;
            _Order();

            // Decides the order's meaning: allies and neutrals are approached, while enemies are
            // both approached and attacked.
            bool isAlliedOrNeutral = focusUnit.IsTeamOrNeutral(Owner);

            if (moveController != null)
            {
                // Allies, neutrals, or any target for a unit without a weapon get 0 as movement's
                // second argument; enemies get 90% of weapon range, so range 5 gives 4.5.
                if (isAlliedOrNeutral || weaponController == null)
                {
                    moveController.Start(focusUnit, 0.0f);
                }
                else
                {
                    moveController.Start(focusUnit, weaponController.Properties.Range * 0.9f);

                    if (Animator != null)
                    {
                        Animator.ChangeState(AnimationStates.Move, 11, 0.01f);
                    }
                }
            }

            // The weapon starts only against targets that are not on the owner's team.
            if (weaponController != null && !isAlliedOrNeutral)
            {
                weaponController.Start(focusUnit);
            }
        }

        /// <summary>
        /// Movement starts only when QueueCast accepts the cast; a rejected cast leaves the unit
        /// stopped by _Order(). The range argument is 90% of CastRange, so CastRange 10 gives 9.
        /// </summary>
        internal void _Order(Database.Ability ability, Targetable target, Vector3 position)
        {
            StatusController status = Controllers.StatusController;

            if (status != null && !status.IsOrderable)
            {
                return;
            }

            _Order();

            AbilityController controller = Controllers.AbilityController;

            if (controller != null && controller.QueueCast(ability, target, position))
            {
                MovementController moveController = Controllers.MovementController;

                if (moveController != null)
                {
                    // With no target the unit moves toward position instead.
                    if (target == null)
                    {
                        moveController.Start(position, ability.CastRange * 0.9f);
                    }
                    else
                    {
                        moveController.Start(target, ability.CastRange * 0.9f);
                    }
                }
            }
        }
    }
}
