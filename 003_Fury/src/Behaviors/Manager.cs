/*
 * Runs one persistent networked game session: it hosts or joins games over Unity's legacy
 * networking, seats players in the map's commander slots, loads the map and then keeps the
 * registries of commanders, units and deposits. Gameplay changes such as spawning, damage, energy,
 * statuses and token stacks arrive through RPC methods that check their inputs first and then pass
 * the real change to QueuedRPC.Queue as a closure, together with the RPC name and arguments. Unit
 * and deposit ids come from the shared NewBodyID counter, and Find resolves any id by searching
 * deposits, then commanders and their units. GameState goes from Menu to Lobby on hosting or
 * connecting, to Loading in _StartGame, to Playing in Startup, and back to Menu in Cleanup. Most
 * gameplay RPCs ignore calls outside Playing, and each applied change is reported through the
 * public events at the end of the class.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Library=Fury.Database;

namespace Fury.Behaviors
{
    [AddComponentMenu("Fury/Manager")]
    [RequireComponent(typeof(NetworkView))]
    public sealed class Manager : MonoBehaviour
    {
        #region Empty
        /// <summary>
        /// Default message info, passed as the info argument whenever an RPC method is called
        /// directly on this machine instead of arriving over the network.
        /// </summary>
        public static NetworkMessageInfo Empty
        { get; private set; }
        #endregion

        #region Instance
        /// <summary>
        /// The one live manager, set in Awake; a second manager that wakes while this is set
        /// destroys its own object.
        /// </summary>
        public static Manager Instance
        {
            get;
            private set;
        }
        #endregion

        #region NewBodyID
        /// <summary>
        /// Shared counter for unit and deposit ids. _StartGame resets it to 100, and each use
        /// post-increments it, so the first body of a game gets id 100, the next 101, and so on.
        /// </summary>
        internal int NewBodyID;
        #endregion

        #region AvailableMaps
        /// <summary>
        /// Maps a client can be told to use; SetMap picks the entry whose DefinitionID matches the
        /// id sent by the server.
        /// </summary>
        public Library.Map[] AvailableMaps;
        #endregion

        #region AvailableDefinitions
        /// <summary>
        /// Every Definition asset keyed by DefinitionID, rebuilt in Startup; the RPCs resolve the
        /// type ids they receive through it and then cast to the expected definition kind.
        /// </summary>
        public General.ReadOnlyDictionary<int, Library.Definition> AvailableDefinitions;
        #endregion

        #region LocalHailData
        /// <summary>
        /// Tag bytes for this machine's own commander. Host, Join and Join set it, replacing null
        /// or empty input with EmptyArray; it is sent to the server in OnConnectedToServer or used
        /// directly for the host's commander.
        /// </summary>
        private byte[] LocalHailData;
        #endregion

        #region Commanders
        /// <summary>
        /// Commanders in the order they were added. Handshake relies on a newly created commander
        /// being appended at the end.
        /// </summary>
        public General.ReadOnlyList<Commander> Commanders
        {
            get;
            private set;
        }
        #endregion

        #region Deposits
        /// <summary>
        /// Deposits keyed by their body id, filled by Startup and _CreateDeposit and emptied by
        /// RemoveDeposit and Cleanup.
        /// </summary>
        public General.ReadOnlyDictionary<int, Deposit> Deposits
        {
            get;
            private set;
        }
        #endregion

        #region GameState
        /// <summary>
        /// Current session phase; Update, OnPlayerConnected and the gameplay RPCs branch on it.
        /// </summary>
        public GameStates GameState
        {
            get;
            private set;
        }
        #endregion

        #region Map
        /// <summary>
        /// Map of the current session, set by Host on the server and by SetMap on clients; slot
        /// lookups in GetEmptyIndex, CreateCommander and _StartGame read its Commanders.
        /// </summary>
        public Fury.Database.Map Map
        { get; private set; }
        #endregion

        #region NavMeshAgentType
        private Type _NavMeshAgentType;
        /// <summary>
        /// Agent type for units to use. Reading it gives UnityNavMeshAgent whenever the stored type
        /// is null or does not implement INavMeshAgent, since IsAssignableFrom returns false for
        /// null.
        /// </summary>
        public Type NavMeshAgentType
        {
            get
            {
                return typeof(INavMeshAgent).IsAssignableFrom(_NavMeshAgentType) ? _NavMeshAgentType : typeof(UnityNavMeshAgent);
            }

            set
            {
                // A rejected type only logs a warning and leaves the earlier stored type in place.
                if (!typeof(INavMeshAgent).IsAssignableFrom(value))
                {
                    Debug.LogWarning("Nav mesh agents must implement Fury.INavMeshAgent.");
                    return;
                }

                _NavMeshAgentType = value;
            }
        }
        #endregion

        #region EmptyArray
        internal static byte[] EmptyArray { get; private set; }
        #endregion

        static Manager()
        {
            Empty = new NetworkMessageInfo();
            EmptyArray = new byte[1];
        }

        #region Unity Messages
        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void Awake()
        {
            if(Instance != null)
            {
                Debug.LogWarning("Only one manager can be initialized at a time. Self destructing!");
                Destroy(gameObject);
                return;
            }

            // Lets the game keep running, and so keep servicing the network, while the window is
            // out of focus.
            Application.runInBackground = true;
            Instance = this;
            this.Commanders = new General.ReadOnlyList<Commander>();
            this.Deposits = new General.ReadOnlyDictionary<int, Deposit>();
            this.GameState = GameStates.Menu;
            // Keeps the manager alive when _StartGame loads the map scene; commanders are parented
            // under this object in CreateCommander, so they survive the load with it.
            DontDestroyOnLoad(Instance.gameObject);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void Update()
        {
            Timer.Update();
            QueuedRPC.Update(Time.deltaTime);

            switch(GameState)
            {
                case GameStates.Playing:
                    Hud.Update();
                    // Being neither client nor server while in a session means the connection is
                    // gone, so Disconnect is called to end it cleanly.
                    if (!Network.isClient && !Network.isServer)
                    {
                        Disconnect();
                    }

                    break;
                case GameStates.Lobby:
                    if (!Network.isClient && !Network.isServer)
                    {
                        Disconnect();
                    }

                    break;
            }
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void OnConnectedToServer()
        {
            GameState = GameStates.Lobby;
            gameObject.GetComponent<NetworkView>().RPC("Handshake", RPCMode.Server, new object[] { Network.AllocateViewID(), LocalHailData });
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void OnDisconnectedFromServer()
        {
            this.Cleanup();
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void OnServerInitialized()
        {
            CommanderIndices? emptyIdx = this.GetEmptyIndex(true); //Defaulting to host having first selected index.
            this.CreateCommander(Network.AllocateViewID(), true, false, (int)emptyIdx.Value, this.LocalHailData);

            GameState = GameStates.Lobby;

            if (OnMapHosted != null)
                OnMapHosted();
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void OnPlayerDisconnected(NetworkPlayer player)
        {
            Commander c = this.Commanders.First((item) => { return item.gameObject.GetComponent<NetworkView>().owner == player; });
            if (c == null) return;

            this.GetComponent<NetworkView>().RPC("RemoveCommander", RPCMode.All, c.Identifier);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void OnPlayerConnected(NetworkPlayer player)
        {
            if (GameState != GameStates.Lobby)
                Network.CloseConnection(player, true);
        }

        #endregion

        /// <summary>
        /// Checks that a map is given and that its scene is in the build, then starts a server with
        /// up to 31 connections. If gameType is null it defaults to "Fury." plus the scene name.
        /// With useNat true, the NAT flag passed to InitializeServer equals register. The game is
        /// listed on the master server only when register is true, with a null comment sent as an
        /// empty string.
        /// </summary>
        public void Host(int port, Library.Map map, string gameType, string comment, bool register, byte[] cmdrTag)
        {
            if (map == null)
            {
                Debug.LogWarning("You must specify a valid map to host a game.");
                return;
            }

            if (!Application.CanStreamedLevelBeLoaded(map.Scene))
            {
                Debug.LogWarning("Did you forget to add the map's associated scene to the build settings?");
                return;
            }


            if (gameType == null)
                gameType = "Fury." + map.Scene;

            bool useNat = true;
            Debug.Log(string.Concat("Hosting ", map.Name, ", using NAT Punchthrough: ", useNat));

            this.Map = map;
            this.LocalHailData = cmdrTag == null || cmdrTag.Length == 0 ? EmptyArray : cmdrTag;

            Network.InitializeSecurity();
            Network.InitializeServer(31, port, !useNat ? false : register);

            if (register == true)
                MasterServer.RegisterHost(gameType, map.Name, comment == null ? "" : comment);
        }

        /// <summary>
        /// Joins a game found on the master server, storing the tag bytes first so
        /// OnConnectedToServer can send them in the handshake.
        /// </summary>
        public void Join(HostData game, byte[] data)
        {
            Debug.Log(string.Concat("Joining ", string.Join(".", game.ip), " on port ", game.port, "."));
            this.LocalHailData = data == null || data.Length == 0 ? EmptyArray : data;
            Network.Connect(game);
        }

        /// <summary>
        /// Same as the HostData overload, but connects to an explicit address and port.
        /// </summary>
        public void Join(string ip, int port, byte[] tagData)
        {
            Debug.Log(string.Concat("Joining ", ip, " on port ", port, "."));
            this.LocalHailData = tagData == null || tagData.Length == 0 ? EmptyArray : tagData;
            Network.Connect(ip, port);
        }

        /// <summary>
        /// Only closes the connection; the session state is torn down later by
        /// OnDisconnectedFromServer through Cleanup.
        /// </summary>
        public void Disconnect()
        {
            Network.Disconnect();
        }

        /// <summary>
        /// Returns to Menu and destroys every commander object along with its units, then clears
        /// the timers, queued RPCs, deposits and the commander list so a new session starts empty.
        /// Null unit entries are skipped.
        /// </summary>
        private void Cleanup()
        {
            this.GameState = GameStates.Menu;

            for (int i = 0; i < Commanders.Count; i++)
            {
                Commander c = Commanders[i];
                foreach (Unit u in c.Units)
                {
                    if (u != null)
                        Destroy(u.gameObject);
                }

                Destroy(c.gameObject);
            }

            Timer.Clear();
            QueuedRPC.Clear();
            Deposits.Clear();
            this.Commanders.Clear();
        }

        /// <summary>
        /// Runs once the map scene is loaded. It indexes all definitions, then registers the units
        /// and deposits placed in the scene, giving each a new body id. Units come first, so with
        /// NewBodyID at 100, two scene units and one deposit get ids 100, 101 and 102. Finally it
        /// switches to Playing and raises OnMapLoaded.
        /// </summary>
        internal void Startup()
        {
            //Initialize definitions.
            this.AvailableDefinitions = new General.ReadOnlyDictionary<int, Library.Definition>();
            Library.Definition[] definitions = (Library.Definition[])FindObjectsOfTypeIncludingAssets(typeof(Library.Definition));
            foreach (Library.Definition def in definitions)
            {
                AvailableDefinitions.Add(def.DefinitionID, def);
            }

            //Initialize units.
            foreach(Unit u in (Unit[])FindSceneObjectsOfType(typeof(Unit)))
            {
                // A scene unit belongs to the commander whose slot index equals its DefaultOwner;
                // units with no such commander or no properties are destroyed rather than
                // registered.
                Commander owner = Manager.Instance.Commanders.First((c) => { return c.Index == u.DefaultOwner; });
                if (owner == null)
                {
                    Destroy(u.gameObject);
                    Debug.LogWarning("Destroyed an entity because Commander (" + u.DefaultOwner + ") does not exist.");
                    continue;
                }

                if(u.Properties == null)
                {
                    Destroy(u.gameObject);
                    Debug.LogWarning("Destroyed an entity because its properties were not set.");
                    continue;
                }

                int id = this.NewBodyID++;
                u.Initialize(u.Properties, owner, id, null);
                owner.Units.Add(id, u);
            }

            //Initialize deposits.
            foreach (Deposit d in (Deposit[])FindSceneObjectsOfType(typeof(Deposit)))
            {
                if (d.Properties == null)
                {
                    Destroy(d.gameObject);
                    Debug.LogWarning("Destroyed a deposit  because its properties were not set.");
                    continue;
                }

                int id = this.NewBodyID++;
                d.Initialize(d.Properties, id, null);
                Instance.Deposits.Add(id, d);
            }

            GameState = GameStates.Playing;

            if (OnMapLoaded != null)
                OnMapLoaded();
        }

        /// <summary>
        /// Gives the first map slot, in map order, that allows players (Player or Both) and has no
        /// commander yet, or null when all such slots are taken. With slots A (Player), B (AI) and
        /// C (Both) and a commander already in A, the candidates are A and C, A is struck out, and
        /// C is returned.
        /// </summary>
        private CommanderIndices? GetEmptyIndex(bool humansOnly)
        {
            List<Library.Commander> freeSlots = new List<Library.Commander>();
            foreach (Library.Commander slot in this.Map.Commanders)
            {
                if (slot.CommanderType == CommanderTypes.Both || slot.CommanderType == CommanderTypes.Player)
                {
                    freeSlots.Add(slot);
                }

            }
            for (int i = 0; i < Commanders.Count; i++)
            {
                for (int j = 0; j < freeSlots.Count; j++)
                {
                    if (freeSlots[j].DefaultIndex == Commanders[i].Index)
                    {
                        // Stepping j back after RemoveAt keeps the next candidate, now moved into
                        // position j, from being skipped.
                        freeSlots.RemoveAt(j--);
                    }
                }
            }

            foreach (Library.Commander c in freeSlots) return c.DefaultIndex;
            return null;
        }

        /// <summary>
        /// Searches deposits first, then each commander's own Identifier, then that commander's
        /// units, and returns the first hit cast to T. A hit of the wrong kind gives null instead
        /// of a continued search, so Find&lt;Unit&gt; on a deposit id returns null.
        /// </summary>
        public T Find<T>(int id) where T : class, IEntity
        {
            if (this.Deposits.ContainsKey(id))
            {
                return Deposits[id] as T;
            }

            for (int i = 0; i < Commanders.Count; i++)
            {
                Commander cmdr = Commanders[i];

                if (cmdr.Identifier == id)
                    return cmdr as T;

                if (cmdr.Units.ContainsKey(id))
                    return cmdr.Units[id] as T;
            }

            return null;
        }

        /// <summary>
        /// Server-only request to put an AI commander in a slot. It fails when the slot is already
        /// taken or the map slot does not allow AI; otherwise it broadcasts CreateCommander to
        /// every peer with a fresh view id and returns true.
        /// </summary>
        public bool CreateAICommander(CommanderIndices idx, byte[] tagData)
        {
            if (!Network.isServer) return false;

            Commander cmdrcheck = this.Commanders.First((c) => { return c.Index == idx; });
            if (cmdrcheck != null) return false;

            bool perm = false;
            foreach (Fury.Database.Commander slot in this.Map.Commanders)
            {
                if (slot.DefaultIndex == idx)
                {
                    if (slot.CommanderType == CommanderTypes.AI || slot.CommanderType == CommanderTypes.Both)
                    {
                        perm = true;
                    }
                }
            }

            if (!perm) return false;

            Debug.Log("Creating AI Commander.");
            this.GetComponent<NetworkView>().RPC("CreateCommander", RPCMode.All, new object[] { Network.AllocateViewID(), false, true, (int)idx, tagData == null || tagData.Length == 0 ? EmptyArray : tagData });
            return true;
        }

        /// <summary>
        /// Starts the game from this machine, passing Empty because the call is not a received RPC.
        /// </summary>
        public bool StartGame()
        {
            return this._StartGame(false, Empty);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        internal bool _StartGame(bool debugLaunch, NetworkMessageInfo info)
        {
            if (this.Map == null)
            {
                Debug.LogWarning("A proper map wasn't found.");
                return false;
            }

            foreach (Library.Commander slot in this.Map.Commanders)
            {
                if (slot != null && slot.IsRequired)
                {
                    Commander c = this.Commanders.First((item) => { return item.Index == slot.DefaultIndex; });
                    if (c == null)
                    {
                        Debug.LogWarning("This game cannot start without Commander " + slot.DefaultIndex + ".");
                        return false;
                    }
                }
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "_StartGame", info, RPCPermissions.Server, () =>
            {
                Debug.Log("Loading map...");

                if (Network.isServer)
                    MasterServer.UnregisterHost();

                GameState = GameStates.Loading;
                NewBodyID = 100;
                // A debug launch resets each commander's GameTime and skips the scene load,
                // staying in the scene that is already open.
                if (debugLaunch)
                {
                    foreach (Commander c in Commanders) c.GameTime = 0.0;
                    return;
                }

                Application.LoadLevel(Map.Scene);
            }, debugLaunch);

            return true;
        }
        #region Network Delegates

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        private void Handshake(NetworkViewID id, byte[] tag, NetworkMessageInfo info)
        {
            CommanderIndices? emptyIdx = this.GetEmptyIndex(true);
            if (emptyIdx == null)
            {
                Debug.LogWarning(info.sender + " tried to connect, but no slots were available.");
                Network.CloseConnection(info.sender, true);
                return;
            }

            this.gameObject.GetComponent<NetworkView>().RPC("SetMap", info.sender, new object[] { this.Map.DefinitionID });
            this.CreateCommander(id, false, false, (int)emptyIdx, tag /*Name or stuffs*/);
            // CreateCommander with ai false always appends, so the last entry is the commander
            // that was just created.
            Commander joiner = Commanders[Commanders.Count - 1];

            this.gameObject.GetComponent<NetworkView>().RPC("CreateCommander", info.sender, new object[] { id, true, joiner.IsAI, (int)emptyIdx, tag });

            for (int i = 0; i < Commanders.Count; i++)
            {
                Commander c = Commanders[i];
                if (c.GetComponent<NetworkView>().viewID != id)
                {
                    this.gameObject.GetComponent<NetworkView>().RPC("CreateCommander", info.sender, new object[] { c.GetComponent<NetworkView>().viewID, false, c.IsAI, (int)c.Index, c.Controllers.TagController.Tag });
                    if (!c.IsLocal && !c.IsAI)
                    {
                        this.gameObject.GetComponent<NetworkView>().RPC("CreateCommander", c.GetComponent<NetworkView>().viewID.owner, new object[] { joiner.gameObject.GetComponent<NetworkView>().viewID, false, joiner.IsAI, (int)joiner.Index, tag });
                    }
                }
            }
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        private void SetMap(int mapID)
        {
            if (!Network.isServer)
            {
                foreach (Library.Map m in this.AvailableMaps)
                {
                    if (m.DefinitionID == mapID)
                    {
                        Map = m;
                        Debug.Log("Setting map: " + m.Name);
                    }
                }
            }
        }

        [RPC, ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void CreateCommander(NetworkViewID viewID, bool local, bool ai, int idx, byte[] tag)
        {
            if (ai)
            {
                Commander cmdrcheck = this.Commanders.First((c) => { return (int)c.Index == idx; });
                if (cmdrcheck != null) return;

                Library.Commander slot = null;
                foreach (Library.Commander m in this.Map.Commanders)
                {
                    if ((int)m.DefaultIndex == idx)
                        if (m.CommanderType == CommanderTypes.AI || m.CommanderType == CommanderTypes.Both)
                            slot = m;
                }

                if (slot == null) return;
                local = false;
            }

            GameObject go = new GameObject("Commander", new Type[] { typeof(NetworkView) });
            go.GetComponent<NetworkView>().viewID = viewID;
            // State sync is turned off and nothing is observed; commander state changes travel
            // only through the manager's RPCs.
            go.GetComponent<NetworkView>().stateSynchronization = NetworkStateSynchronization.Off;
            go.GetComponent<NetworkView>().observed = null;

            Commander commander = go.AddComponent<Commander>();

            int team = 0;
            foreach (Library.Commander slot in this.Map.Commanders)
            {
                if (slot.DefaultIndex == (CommanderIndices)idx) team = slot.DefaultTeam;
            }


            // Parenting under the manager keeps the commander alive across the scene load, since
            // DontDestroyOnLoad covers this object's children.
            go.transform.parent = gameObject.transform;
            commander.Initialize((CommanderIndices)idx, local, ai, team, tag);

            if (OnCommanderJoined != null)
            {
                OnCommanderJoined(commander);
            }

            Commanders.Add(commander);
        }

        [RPC, ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        private void RemoveCommander(int id, NetworkMessageInfo info)
        {
            Commander cmdr = this.Find<Commander>(id);
            if (cmdr != null)
            {
                if (this.OnCommanderLeft != null)
                    this.OnCommanderLeft(cmdr);

                foreach (Unit u in cmdr.Units)
                {
                    Instance.KillUnit(u, Empty);
                }

                Destroy(cmdr.gameObject);
                Commanders.Remove(cmdr);
            }
        }

        /// <summary>
        /// Takes a body id on this machine and returns a stub holding that id and type right away,
        /// because the deposit itself is only built when the queued _CreateDeposit closure runs. A
        /// null type gives null and uses no id.
        /// </summary>
        public IDeposit CreateDeposit(Fury.Database.Deposit depType, Vector3 pos, byte[] tag)
        {
            if (depType == null)
            {
                return null;
            }

            int depid = this.NewBodyID++;
            _CreateDeposit(depid, depType, pos, tag, Empty);
            return new DepositStub(depid, depType);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        private void _CreateDeposit(int depId, int typeID, Vector3 pos, byte[] tag, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Library.Deposit properties = this.AvailableDefinitions[typeID] as Library.Deposit;
            if (properties == null)
            {
                return;
            }

            if (properties.Prefab == null)
            {
                Debug.LogWarning("The prefab (" + properties.Prefab + ") for the entity (" + properties.Name + ") does not exist.");
                return;
            }

            if (tag == null || tag.Length == 0) tag = EmptyArray;

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "_CreateDeposit", info, RPCPermissions.Server, () =>
            {
                GameObject go = Instantiate(properties.Prefab);
                Deposit entity = go.GetComponent<Deposit>();

                if (entity == null)
                    entity = go.AddComponent<Deposit>();

                entity.Initialize(properties, depId, tag);
                go.transform.position = pos;

                Deposits.Add(depId, entity);
            }, depId, typeID, pos, tag);
        }

        /// <summary>
        /// Like CreateDeposit, but the unit also needs an owning commander; a null type or
        /// commander gives null and uses no id.
        /// </summary>
        public IUnit CreateUnit(Fury.Database.Unit unitType, Commander cmdr, Vector3 pos, byte[] tag)
        {
            if (unitType == null || cmdr == null)
            {
                return null;
            }

            int unitid = this.NewBodyID++;
            _CreateUnit(unitid, unitType, cmdr, pos, tag, Empty);
            return new UnitStub(unitid, unitType, cmdr);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        private void _CreateUnit(int unitId, int typeID, int cmdrID, Vector3 pos, byte[] tag, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Commander cmdr = this.Find<Commander>(cmdrID);
            Library.Unit properties = this.AvailableDefinitions[typeID] as Library.Unit;
            if (properties == null || cmdr == null)
            {
                return;
            }

            if (properties.Prefab == null)
            {
                Debug.LogWarning("The prefab for the entity (" + properties.Name + ") does not exist.");
                return;
            }

            if (tag == null || tag.Length == 0) tag = EmptyArray;

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "_CreateUnit", info, RPCPermissions.Server, () =>
            {
                GameObject go = Instantiate(properties.Prefab);
                Unit entity = go.GetComponent<Unit>();

                if (entity == null)
                    entity = go.AddComponent<Unit>();
                // Unity only sends trigger messages when one of the colliding objects has a
                // Rigidbody; making it kinematic keeps physics from moving the unit.
                if (properties.RegisterForTriggers)
                {
                    Rigidbody body = go.GetComponent<Rigidbody>();
                    if (body == null)
                        body = go.AddComponent<Rigidbody>();

                    body.isKinematic = true;
                }

                entity.Initialize(properties, cmdr, unitId, tag);
                go.transform.position = pos;

                cmdr.Units.Add(unitId, entity);
            }, unitId, typeID, cmdrID, pos, tag);
        }

        #endregion

        #region Queued RPCs

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        internal void SetTag(int targetID, byte[] tag, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            if (tag == null || tag.Length == 0) tag = EmptyArray;

            IEntity targetEntity = Instance.Find<IEntity>(targetID);
            Controllers.TagController targetTagController = targetEntity == null ? null : targetEntity.Controllers.TagController;
            if (targetEntity == null || targetTagController == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "SetTag", info, RPCPermissions.Server, () =>
            {
                targetTagController.Tag = tag;
            }, targetID, tag);
        }

        [RPC, ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        internal void RemoveDeposit(int depositID, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Deposit entity = this.Find<Deposit>(depositID);
            if (entity == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "RemoveDeposit", info, RPCPermissions.Server, () =>
            {
                Deposits.Remove(entity.Identifier);
                entity.Properties.OnRemoved(entity);

                if (OnDepositRemoved != null)
                    OnDepositRemoved(entity);

                Destroy(entity);
                entity.IsDestroyed = true;
            }, depositID);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        internal void KillUnit(int targetID, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Unit target = this.Find<Unit>(targetID);
            if (target == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "KillUnit", info, RPCPermissions.Server, () =>
            {
                if (target.Animator != null)
                    target.Animator.ChangeState(AnimationStates.Death, 100, float.MaxValue);

                foreach (Controllers.Controller controller in target.Controllers)
                    controller.Dispose();

                target.Owner.Units.Remove(target);
                target.Properties.OnDead(target, target.Controllers.VitalityController.LastAttacker);

                if (OnUnitDead != null)
                    OnUnitDead(target, target.Controllers.VitalityController.LastAttacker);

                Destroy(target);
                target.IsDestroyed = true;
            }, targetID);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        internal void ChangeOwner(int targetID, int newOwnerID, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Unit target = Instance.Find<Unit>(targetID);
            Commander newOwner = Instance.Find<Commander>(newOwnerID);
            if (target == null || newOwner == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "ChangeOwner", info, RPCPermissions.Server, () =>
            {
                target.Owner.Units.Remove(target);
                newOwner.Units.Add(target, target);
                target.Owner = newOwner;
            }, targetID, newOwnerID);
        }

        [RPC, ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        internal void CreateStack(int stackId, int entityId, int tokenId, byte[] state, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            if (state == null || state.Length == 0) state = EmptyArray;

            Library.Token token = this.AvailableDefinitions[tokenId] as Library.Token;
            if (token == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "CreateStack", info, RPCPermissions.Server, () =>
            {
                IEntity entity = Instance.Find<IEntity>(entityId);
                if (entity == null)
                {
                    Debug.Log("waaahh!");
                    return;
                }

                Controllers.TokenController controller = entity.Controllers.TokenController;
                if (controller == null)
                {
                    Debug.Log("wtf?");
                    return;
                }

                Stack stack = new Stack(stackId, entity, token, state);
                controller.Stacks.Add(stack);
                stack.Token.OnTokenStackCreated(stack);

                if (OnTokenStackCreated != null)
                    OnTokenStackCreated(stack);
            }, stackId, entityId, tokenId, state);
        }

        [RPC, ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        internal void RemoveStack(int entityID, int stackID, NetworkMessageInfo info)
        {
            IEntity entity = Instance.Find<IEntity>(entityID);
            if (entity == null)
            {
                return;
            }

            Controllers.TokenController controller = entity.Controllers.TokenController;
            if (controller == null)
            {
                return;
            }

            Stack stack = controller.Stacks.First((f) => { return f.Identifier == stackID; });
            if (stack == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "RemoveStack", info, RPCPermissions.Server, () =>
            {
                controller.Stacks.Remove(stack);
                stack.Token.OnTokenStackRemoved(stack);

                if (OnTokenStackRemoved != null)
                    OnTokenStackRemoved(stack);
            }, entityID, stackID);
        }

        [RPC, ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        internal void ModifyStackState(int entityID, int stackID, int index, int val, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "ModifyStackState", info, RPCPermissions.Server, delegate
            {             
                IEntity entity = Instance.Find<IEntity>(entityID);
                if (entity == null)
                {
                    return;
                }

                Controllers.TokenController controller = entity.Controllers.TokenController;
                if (controller == null)
                {
                    return;
                }

                Stack stack = controller.Stacks.First((f) => { return f.Identifier == stackID; });
                if (stack == null)
                {
                    return;
                }

                byte oldVal = controller.SetStackState(stackID, (byte)index, (byte)val);
                stack.Token.OnTokenStackStateChanged(stack, (byte)index, oldVal, (byte)val);

                if (OnTokenStackStateChanged != null)
                    OnTokenStackStateChanged(stack, (byte)index, oldVal, (byte)val);
            }, entityID, stackID, index, val);
        }

        [RPC, ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        internal void ModifyHealth(int targetID, int attackerID, int amt, int sourceID, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Unit target = this.Find<Unit>(targetID);
            Unit attacker = this.Find<Unit>(attackerID);
            Library.ChangeSource source = this.AvailableDefinitions[sourceID] as Library.ChangeSource;
            if (target == null || source == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "ModifyHealth", info, RPCPermissions.Server, () =>
            {
                float mod = 1f;

                foreach (var status in target.Controllers.StatusController.Statuses)
                {
                    if (status.Properties is Library.Status.IHealthChange)
                    {
                        mod *= (status.Properties as Library.Status.IHealthChange).GetModifier(target, attacker, source, amt);
                    }
                }

                if (attacker != null)
                {
                    foreach (var status in attacker.Controllers.StatusController.Statuses)
                    {
                        if (status.Properties is Library.Status.IHealthChangeCaused)
                        {
                            mod *= (status.Properties as Library.Status.IHealthChangeCaused).GetModifier(attacker, target, source, amt);
                        }
                    }
                }

                amt = (int)(amt * mod);

                Controllers.VitalityController controller = target.Controllers.VitalityController;
                int oldHealth = controller.Health;
                controller.Health += amt;
                // change is the real difference in Health before and after the write, not amt, so
                // listeners see whatever Health actually stored.
                int change = controller.Health - oldHealth;

                // A loss records the attacker and a gain records the healer; a change of zero
                // leaves both as they were.
                if (change < 0)
                {
                    controller.LastAttacker = attacker;
                }
                else if (change > 0)
                {
                    controller.LastHealer = attacker;
                }

                if (OnHealthAmountChanged != null)
                    OnHealthAmountChanged(target, attacker, source, change);

                // The unit dies only when Health is exactly 0 after the change.
                if (controller.Health == 0)
                {
                    this.KillUnit(target, Empty);
                }
            }, targetID, attackerID, amt, sourceID);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        internal void ModifyEnergy(int unitID, int energyID, int mod, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Unit unit = this.Find<Unit>(unitID);
            Library.Energy energy = this.AvailableDefinitions[energyID] as Library.Energy;
            if (unit == null || energy == null)
            {
                return;
            }

            Controllers.VitalityController controller = unit.Controllers.VitalityController;
            if (controller == null)
            {
                return;
            }

            Controllers.VitalityController.Generator generator = controller.Generators[energy];
            if (generator == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "ModifyEnergy", info, RPCPermissions.Server, () =>
            {
                int oldAmt = generator.Amount;
                generator.Amount += mod;
                int change = generator.Amount - oldAmt;

                if (OnEnergyAmountChanged != null)
                    OnEnergyAmountChanged(unit, energy, change);
            }, unitID, energyID, mod);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        internal void AddStatus(int targetID, int fromID, int statusID, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Library.Status status = this.AvailableDefinitions[statusID] as Library.Status;
            if (status == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "AddStatus", info, RPCPermissions.Server, () =>
            {
                Unit target = this.Find<Unit>(targetID);
                Unit from = this.Find<Unit>(fromID);
                if (target == null)
                {
                    return;
                }

                target.Controllers.StatusController.Add(status, from);
                target.Controllers.StatusController.Update(false);

                if (OnStatusAdded != null)
                    OnStatusAdded(target, from, status);        
            }, targetID, fromID, statusID);
        }

        [ObfuscationAttribute(Feature = "renaming", Exclude = true)]
        [RPC]
        internal void RemoveStatus(int targetID, int statusID, NetworkMessageInfo info)
        {
            if (GameState != GameStates.Playing)
            {
                return;
            }

            Unit target = this.Find<Unit>(targetID);
            Library.Status status = this.AvailableDefinitions[statusID] as Library.Status;
            if (target == null || status == null)
            {
                return;
            }

            QueuedRPC.Queue(this.GetComponent<NetworkView>(), "RemoveStatus", info, RPCPermissions.Server, () =>
            {
                target.Controllers.StatusController.Remove(status);
            }, targetID, statusID);
        }

        #endregion

        #region Relayers

        /// <summary>
        /// Each relay runs the definition's own hook first and then raises the matching public
        /// event, so definition logic reacts before outside listeners.
        /// </summary>
        internal void RelayUnitCreated(Unit unit)
        {
            unit.Properties.OnCreated(unit);

            if (OnUnitCreated != null)
                OnUnitCreated(unit);
        }

        internal void RelayDepositCreated(Deposit deposit)
        {
            deposit.Properties.OnCreated(deposit);

            if (this.OnDepositCreated != null)
                OnDepositCreated(deposit);
        }

        internal void RelayOrderGiven(Unit unit, OrderTypes order)
        {
            if (OnOrderGiven != null)
                OnOrderGiven(unit, order);
        }

        /// <summary>
        /// The status hook receives the tag object given by the caller along with the target and
        /// source.
        /// </summary>
        internal void RelayStatusRemoved(Library.Status status, Unit target, Unit from, object tag)
        {
            status.OnStatusRemoved(tag, target, from);

            if (OnStatusRemoved != null)
                OnStatusRemoved(target, from, status);
        }

        internal void RelayOnTriggerEnter(Unit unit, Collider other)
        {
            if (OnUnitEnterTrigger != null)
                OnUnitEnterTrigger(unit, other);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised at the end of Startup, once scene units and deposits are registered and the state
        /// is Playing.
        /// </summary>
        public event General.Action OnMapLoaded;

        /// <summary>
        /// Raised on the host after its own commander exists and the state is Lobby.
        /// </summary>
        public event General.Action OnMapHosted;

        /// <summary>
        /// Raised from CreateCommander before the commander is added to Commanders.
        /// </summary>
        public event Action<Commander> OnCommanderJoined;

        /// <summary>
        /// Raised from RemoveCommander before the commander's units are killed.
        /// </summary>
        public event Action<Commander> OnCommanderLeft;

        public event Action<Unit> OnUnitCreated;

        public event Action<Deposit> OnDepositCreated;

        public event Action<Deposit> OnDepositRemoved;

        /// <summary>
        /// Raised from KillUnit with the vitality controller's LastAttacker, which may be null.
        /// </summary>
        public event General.DUnitDead OnUnitDead;

        public event General.DOrderGiven OnOrderGiven;

        public event General.DStatusAdded OnStatusAdded;

        public event General.DStatusRemoved OnStatusRemoved;

        public event General.DEnergyAmountChanged OnEnergyAmountChanged;

        public event General.DUnitEnterTrigger OnUnitEnterTrigger;

        public event General.Action<Stack> OnTokenStackCreated;

        public event General.Action<Stack> OnTokenStackRemoved;

        public event General.DTokenStackStateChanged OnTokenStackStateChanged;

        /// <summary>
        /// Raised from ModifyHealth with the real change in Health, after LastAttacker or
        /// LastHealer is updated and before a unit at zero is killed.
        /// </summary>
        public event General.DHealthAmountChanged OnHealthAmountChanged;

        #endregion
    }
}
