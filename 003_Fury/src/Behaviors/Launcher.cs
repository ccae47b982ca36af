/*
 * In Start, hosts a match on the assigned Map, but only while the game is at the Menu, in the
 * editor or with DebugOnly off, and when at most one required commander slot is Player-only. Once
 * the game reaches the Lobby, Update gives each required AI or Both slot an AI commander when no
 * commander holds its default index, then calls _StartGame. Start therefore moves the game into
 * the Lobby through Host, and Update finishes the launch there.
 */
using System;
using System.Linq;
using System.Reflection;

using UnityEngine;
using UnityEngine.Scripting;

namespace Fury.Behaviors
{
    /// <summary>
    /// Starts a local test match from the Menu when run in the editor, or in builds when DebugOnly
    /// is off.
    /// </summary>
    [AddComponentMenu("Fury/Launcher")]
    public sealed class Launcher : MonoBehaviour
    {
        public Fury.Database.Map Map;

        public bool DebugOnly = true;

        [Obfuscation(Feature = "renaming", Exclude = true)]
        private void Start()
        {
            if (Manager.Instance.GameState != GameStates.Menu)
            {
                return;
            }

            if (!Application.isEditor && DebugOnly)
            {
                return;
            }
            
            if (Map == null)
            {
                return;
            }

            // Only required slots typed Player count, because AI and Both slots are filled in
            // Update; a map with two required Player slots makes Start return without hosting.
            int reqUserCmdrs = 0;

            foreach (Database.Commander cmdr in Map.Commanders)
            {
                if (cmdr.CommanderType == CommanderTypes.Player && cmdr.IsRequired)
                {
                    reqUserCmdrs++;
                }
            }

            if (reqUserCmdrs > 1)
            {
                return;
            }
            
            // Random.Range with int arguments excludes the maximum, so the first argument is one
            // of 21000 to 21099, and each run gets two fresh GUID strings.
            Manager.Instance.Host(
                UnityEngine.Random.Range(21000, 21100),
                Map, Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), false, null);
        }

        [Obfuscation(Feature = "renaming", Exclude = true)]
        private void Update()
        {
            // Runs each frame while the state is Lobby, repeating Start's DebugOnly check so
            // builds with DebugOnly set never start a match here.
            if (Manager.Instance.GameState == GameStates.Lobby)
            {
                if (!Application.isEditor && DebugOnly)
                {
                    return;
                }

                foreach (Database.Commander mapCmdr in Manager.Instance.Map.Commanders)
                {
                    if (!mapCmdr.IsRequired)
                    {
                        continue;
                    }

                    // Player-only slots are skipped, so only required AI and Both slots can get an
                    // AI commander.
                    if (mapCmdr.CommanderType != CommanderTypes.AI && mapCmdr.CommanderType != CommanderTypes.Both)
                    {
                        continue;
                    }

                    // First returns null when nothing matches, so an empty slot gets an AI commander.
                    Commander cmdr = Manager.Instance.Commanders.First(c => c.Index == mapCmdr.DefaultIndex);
                    
                    if (cmdr == null)
                    {
                        Manager.Instance.CreateAICommander(mapCmdr.DefaultIndex, null);
                    }
                }

                // Comes after the loop so that the AI commanders created above exist before the
                // game starts.
                Manager.Instance._StartGame(true, Manager.Empty);
            }
        }
    }
}
