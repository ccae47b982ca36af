/*
 * Serializable per-map commander slot settings: whether the slot is required, its default team,
 * the locked-teams flag and which commander type may fill it. The fields are serialized and
 * exposed through read-only properties, while DefaultIndex has no serialized field and is set from
 * inside the assembly.
 */
using System.Reflection;
using Fury.Behaviors;
using UnityEngine;

namespace Fury.Database
{
    [System.Serializable]
    public sealed class Commander
    {
        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        private bool _IsRequired;

        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        private int _DefaultTeam;

        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        private bool _LockedTeams;

        /// <summary>
        /// Defaults to Both, which Launcher treats like AI when filling required slots.
        /// </summary>
        [SerializeField]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        private CommanderTypes _CommanderType = CommanderTypes.Both;

        public CommanderTypes CommanderType
        {
            get { return _CommanderType; }
        }

        public bool IsRequired
        {
            get { return _IsRequired; }
        }

        public int DefaultTeam
        {
            get { return _DefaultTeam; }
        }

        public bool LockedTeams
        {
            get { return _LockedTeams; }
        }

        public CommanderIndices DefaultIndex { get; internal set; }
        
        public Commander()
        {
        }
    }
}
