// Stand-in for the Unity engine (not the real engine): Host, the stand-in-only entry that plays the editor,
// the player and the network wire (frames, assets, levels, input, remote parties).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An RPC this process sent to another party (see Host.Outbox).</summary>
    public sealed class SentRPC
    {
        internal SentRPC(NetworkPlayer target, NetworkViewID view, string name, object[] args)
        {
            Target = target;
            View = view;
            Name = name;
            Args = args;
        }

        public NetworkPlayer Target { get; }
        public NetworkViewID View { get; }
        public string Name { get; }
        public object[] Args { get; }

        public override string ToString()
        {
            return Name + " -> player " + Target + " (" + View + ", " + Args.Length + " args)";
        }
    }

    /// <summary>What the editor and the player do: runs frames, loads assets and levels, sets input and plays the network.</summary>
    public static class Host
    {
        // ---- lifetime and frames ----

        /// <summary>
        /// Destroys everything (no messages are sent), clears levels, log, outbox, registration, input, network
        /// role, remote players and pings; time back to 0; playing in the editor; screen 1024x768; Random reseeded.
        /// </summary>
        public static void Reset()
        {
            Engine.Reset();
        }

        /// <summary>
        /// One frame: clocks advance by deltaTime; pending Awake; Start; Update; coroutines; triggers;
        /// then deferred destroys and a pending level load.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Engine.Frame(deltaTime);
        }

        /// <summary>Runs frames of deltaTime until that much game time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            if (deltaTime <= 0)
                throw new ArgumentOutOfRangeException(nameof(deltaTime), "Frames must be longer than 0.");
            double end = Engine.clock + seconds;
            while (Engine.clock < end - 1e-5)
                Engine.Frame(deltaTime);
        }

        /// <summary>Application.isPlaying; when false (edit mode) only [ExecuteInEditMode] scripts run.</summary>
        public static bool IsPlaying
        {
            get { return Engine.isPlaying; }
            set { Engine.isPlaying = value; }
        }

        /// <summary>Application.isEditor.</summary>
        public static bool IsEditor
        {
            get { return Engine.isEditor; }
            set { Engine.isEditor = value; }
        }

        /// <summary>Debug.Log lines, warnings as "Warning: ...", and "Exception: ..." for what a script threw.</summary>
        public static List<string> Log
        {
            get { return Engine.log; }
        }

        // ---- levels and assets ----

        /// <summary>Adds a level to the build list (its index is the order added) with the code that builds its scene.</summary>
        public static void AddLevel(string name, Action build)
        {
            Engine.levels.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>Creates an asset, names it, sets its fields from <paramref name="fields"/> (see Apply), then sends OnEnable.</summary>
        public static T LoadAsset<T>(string name, object fields = null) where T : ScriptableObject
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset._name = name ?? "";
            Serialization.FillEmptyCollections(asset);
            Serialization.Apply(asset, fields);
            Engine.Send(asset, "OnEnable");
            return asset;
        }

        /// <summary>Creates a plain [Serializable] object and sets its fields (see Apply).</summary>
        public static T Deserialize<T>(object fields)
        {
            object value = Activator.CreateInstance(typeof(T), true);
            Serialization.FillEmptyCollections(value);
            return (T)Serialization.Apply(value, fields);
        }

        /// <summary>
        /// For each public property of <paramref name="fields"/> (e.g. <c>new { _Radius = 1f }</c>) sets the instance
        /// field of that name (any visibility, base types too), converting numbers and enums.
        /// Throws on an unknown field name. Returns target.
        /// </summary>
        public static T Apply<T>(T target, object fields)
        {
            return (T)Serialization.Apply(target, fields);
        }

        /// <summary>Creates a GameObject as an asset (a prefab): not in the scene, no messages, found by no scene search.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name, true);
            if (components != null)
                foreach (var type in components)
                    go.AddComponent(type);
            return go;
        }

        // ---- input and screen ----

        public static Vector3 MousePosition
        {
            get { return Engine.mousePosition; }
            set { Engine.mousePosition = value; }
        }

        public static void SetAxis(string axis, float value)
        {
            Engine.axes[axis] = value;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                Engine.keys.Add(key);
            else
                Engine.keys.Remove(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down)
                Engine.mouseButtons.Add(button);
            else
                Engine.mouseButtons.Remove(button);
        }

        public static void SetScreen(int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(nameof(width), "The screen needs a positive size.");
            Engine.screenWidth = width;
            Engine.screenHeight = height;
        }

        // ---- network wire ----

        /// <summary>Player 0.</summary>
        public static NetworkPlayer Server
        {
            get { return new NetworkPlayer(0); }
        }

        /// <summary>The player a client process is (default 1).</summary>
        public static NetworkPlayer ClientPlayer
        {
            get { return Engine.clientPlayer; }
            set { Engine.clientPlayer = value; }
        }

        /// <summary>RPCs this process sent to other parties, in order.</summary>
        public static List<SentRPC> Outbox
        {
            get { return Engine.outbox; }
        }

        /// <summary>{ gameType, gameName, comment } from MasterServer.RegisterHost, or null.</summary>
        public static string[] Registration
        {
            get { return Engine.registration; }
        }

        /// <summary>The remote players connected to this server.</summary>
        public static IList<NetworkPlayer> Players
        {
            get { return Engine.remotePlayers.AsReadOnly(); }
        }

        /// <summary>A remote player joins this server (players 1, 2, 3...): sends OnPlayerConnected(player).</summary>
        public static NetworkPlayer ConnectPlayer()
        {
            if (Engine.role != Engine.Role.Server)
                throw new InvalidOperationException("Only a server (after Network.InitializeServer) has players join it.");
            var player = new NetworkPlayer(Engine.nextRemotePlayer++);
            Engine.remotePlayers.Add(player);
            Engine.Broadcast("OnPlayerConnected", player);
            return player;
        }

        /// <summary>A connected remote player leaves: sends OnPlayerDisconnected(player).</summary>
        public static void DisconnectPlayer(NetworkPlayer player)
        {
            if (Engine.remotePlayers.Remove(player))
                Engine.Broadcast("OnPlayerDisconnected", player);
        }

        /// <summary>A view id as that remote player would allocate it.</summary>
        public static NetworkViewID AllocateViewID(NetworkPlayer owner)
        {
            return Engine.NewViewID(owner);
        }

        /// <summary>
        /// Delivers an RPC that a remote party sent to the view with that id: info.sender = sender and a
        /// timestamp above 0.
        /// </summary>
        public static void Receive(NetworkPlayer sender, NetworkViewID view, string method, params object[] args)
        {
            var target = Engine.FindView(view);
            if (target == null)
            {
                Debug.LogWarning("Received RPC '" + method + "' for a NetworkView that does not exist (" + view + ").");
                return;
            }
            Engine.DeliverRPC(target, method, args ?? new object[0], sender);
        }

        /// <summary>The figure Network.GetAveragePing gives for that player.</summary>
        public static void SetPing(NetworkPlayer player, int milliseconds)
        {
            Engine.pings[player] = milliseconds;
        }
    }
}
