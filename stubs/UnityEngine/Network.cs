// Stand-in for the Unity engine (not the real engine): legacy networking. Nothing goes on a wire: calls for
// other parties land in Host.Outbox, calls from them come in through Host.Receive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A party of the game: the server is player 0.</summary>
    public struct NetworkPlayer
    {
        internal readonly int index;

        internal NetworkPlayer(int index)
        {
            this.index = index;
        }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
        public override bool Equals(object other) { return other is NetworkPlayer p && p.index == index; }
        public override int GetHashCode() { return index; }
        public override string ToString() { return index.ToString(System.Globalization.CultureInfo.InvariantCulture); }
    }

    public struct NetworkViewID
    {
        readonly NetworkPlayer _owner;
        internal readonly int id;

        internal NetworkViewID(NetworkPlayer owner, int id)
        {
            _owner = owner;
            this.id = id;
        }

        public NetworkPlayer owner { get { return _owner; } }

        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id && a._owner == b._owner; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !(a == b); }
        public override bool Equals(object other) { return other is NetworkViewID v && v == this; }
        public override int GetHashCode() { return id * 397 ^ _owner.index; }
        public override string ToString() { return "ViewID " + _owner + " " + id; }
    }

    public struct NetworkMessageInfo
    {
        internal double _timestamp;
        internal NetworkPlayer _sender;

        /// <summary>Above 0 for a call that came through the network layer; 0 for <c>new NetworkMessageInfo()</c>.</summary>
        public double timestamp { get { return _timestamp; } }
        public NetworkPlayer sender { get { return _sender; } }
    }

    public enum RPCMode
    {
        Server = 0,
        All = 2,
    }

    public enum NetworkStateSynchronization
    {
        Off = 0,
        ReliableDeltaCompressed = 1,
        Unreliable = 2,
    }

    public sealed class HostData
    {
        public string[] ip;
        public int port;
    }

    public static class MasterServer
    {
        public static void RegisterHost(string gameType, string gameName, string comment)
        {
            Engine.registration = new[] { gameType, gameName, comment };
        }

        public static void UnregisterHost()
        {
            Engine.registration = null;
        }
    }

    /// <summary>Sends and receives RPCs for its GameObject.</summary>
    public sealed class NetworkView : Behaviour
    {
        [NonSerialized] NetworkViewID _viewID;
        Object _observed;
        NetworkStateSynchronization _stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;

        internal NetworkView()
        {
            _viewID = Engine.NewViewID(Host.Server);
        }

        public NetworkViewID viewID { get { return _viewID; } set { _viewID = value; } }
        public NetworkPlayer owner { get { return _viewID.owner; } }
        public Object observed { get { return _observed; } set { _observed = value; } }
        public NetworkStateSynchronization stateSynchronization { get { return _stateSynchronization; } set { _stateSynchronization = value; } }

        /// <summary>
        /// All: runs here at once and goes to the other parties (from the server: each remote player; from a
        /// client: the server). Server: runs here on the server, goes to the server from a client.
        /// </summary>
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            args = args ?? new object[0];
            bool local;
            if (mode == RPCMode.All)
            {
                local = true;
                if (Engine.role == Engine.Role.Server)
                    foreach (var p in Engine.remotePlayers.ToArray())
                        Engine.SendRemote(p, this, name, args);
                else if (Engine.role == Engine.Role.Client)
                    Engine.SendRemote(Host.Server, this, name, args);
            }
            else
            {
                local = Engine.role == Engine.Role.Server;
                if (Engine.role == Engine.Role.Client)
                    Engine.SendRemote(Host.Server, this, name, args);
            }
            if (local)
                Engine.DeliverRPC(this, name, args, Network.player);
        }

        /// <summary>Goes to that player; a call addressed to this process's own player is dropped.</summary>
        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (target == Network.player)
                return;
            Engine.SendRemote(target, this, name, args ?? new object[0]);
        }
    }

    /// <summary>This process's role: server, client or neither. Host plays the other parties.</summary>
    public static class Network
    {
        /// <summary>0 for the server (and when not connected), Host.ClientPlayer for a client.</summary>
        public static NetworkPlayer player
        {
            get { return Engine.role == Engine.Role.Client ? Engine.clientPlayer : Host.Server; }
        }

        public static bool isServer { get { return Engine.role == Engine.Role.Server; } }
        public static bool isClient { get { return Engine.role == Engine.Role.Client; } }

        public static void InitializeSecurity()
        {
        }

        /// <summary>Makes this process the server and sends OnServerInitialized.</summary>
        public static void InitializeServer(int connections, int listenPort, bool useNat)
        {
            Engine.role = Engine.Role.Server;
            Engine.remotePlayers.Clear();
            Engine.nextRemotePlayer = 1;
            Engine.Broadcast("OnServerInitialized");
        }

        /// <summary>Makes this process a client and sends OnConnectedToServer.</summary>
        public static void Connect(string IP, int remotePort)
        {
            Engine.role = Engine.Role.Client;
            Engine.remotePlayers.Clear();
            Engine.Broadcast("OnConnectedToServer");
        }

        public static void Connect(HostData hostData)
        {
            Connect(hostData != null && hostData.ip != null && hostData.ip.Length > 0 ? hostData.ip[0] : "", hostData != null ? hostData.port : 0);
        }

        /// <summary>Ends the server or client role and sends OnDisconnectedFromServer; otherwise does nothing.</summary>
        public static void Disconnect()
        {
            if (Engine.role == Engine.Role.None)
                return;
            Engine.role = Engine.Role.None;
            Engine.remotePlayers.Clear();
            Engine.Broadcast("OnDisconnectedFromServer");
        }

        /// <summary>On the server: drops that remote player and sends OnPlayerDisconnected(player).</summary>
        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            if (Engine.role == Engine.Role.Server)
            {
                if (Engine.remotePlayers.Remove(target))
                    Engine.Broadcast("OnPlayerDisconnected", target);
            }
            else if (Engine.role == Engine.Role.Client && target == Host.Server)
            {
                Disconnect();
            }
        }

        /// <summary>A new view id owned by Network.player.</summary>
        public static NetworkViewID AllocateViewID()
        {
            return Engine.NewViewID(player);
        }

        /// <summary>0 for this process's own player, else the figure set by Host.SetPing (default 0).</summary>
        public static int GetAveragePing(NetworkPlayer player)
        {
            if (player == Network.player)
                return 0;
            int ping;
            return Engine.pings.TryGetValue(player, out ping) ? ping : 0;
        }
    }
}
