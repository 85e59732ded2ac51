// Stand-in for Netcode for GameObjects (Unity.Netcode) and Unity.Collections: one NetworkManager a peer,
// all in one process. A client joins the listening host; named messages pass between them in memory as
// bytes, and what the host spawns from a registered prefab is spawned on every client under the same id.
using System;
using System.Collections.Generic;
using System.Linq;
using LethalLib.Modules;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Temp }
}

namespace Unity.Netcode
{
    using Unity.Collections;

    public struct NetworkTime
    {
        public NetworkTime(double time) => Time = time;
        public double Time { get; }
    }

    public sealed class NetworkClient
    {
        public NetworkObject PlayerObject;
    }

    public sealed class NetworkManager : MonoBehaviour
    {
        static NetworkManager first;
        internal static NetworkManager scope;
        internal NetworkManager server;
        internal readonly Dictionary<ulong, NetworkManager> peers = new Dictionary<ulong, NetworkManager>();
        internal readonly Dictionary<ulong, NetworkObject> spawned = new Dictionary<ulong, NetworkObject>();
        internal ulong nextObjectId = 1;

        // The peer whose object runs a message or receives one, else the first manager made.
        public static NetworkManager Singleton => scope ? scope : first;
        public const ulong ServerClientId = 0;
        public bool IsServer { get; private set; }
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        public NetworkTime ServerTime => new NetworkTime(UnityEngine.Time.timeAsDouble);
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new Dictionary<ulong, NetworkClient>();
        public IReadOnlyList<ulong> ConnectedClientsIds => ConnectedClients.Keys.ToList();
        public CustomMessagingManager CustomMessagingManager { get; private set; }

        void Awake()
        {
            if (!first) first = this;
        }

        public bool StartHost()
        {
            if (IsListening) return false;
            IsServer = IsListening = true;
            CustomMessagingManager = new CustomMessagingManager(this);
            ConnectedClients[ServerClientId] = new NetworkClient();
            return true;
        }

        public bool StartClient()
        {
            // Joins the listening host at once and in process, while the library connects
            // asynchronously over a transport.
            server = UnityEngine.Object.live.OfType<NetworkManager>().First(m => m.IsServer && m.IsListening);
            LocalClientId = (ulong)server.ConnectedClients.Count;
            IsListening = true;
            CustomMessagingManager = new CustomMessagingManager(this);
            server.ConnectedClients[LocalClientId] = new NetworkClient();
            server.peers[LocalClientId] = this;
            foreach (var o in server.spawned.Values.ToList()) o.Replicate(this);
            return true;
        }

        internal NetworkManager Peer(ulong clientId) =>
            IsServer ? peers.TryGetValue(clientId, out var peer) ? peer : null : clientId == ServerClientId ? server : null;
    }

    public sealed class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);
        readonly NetworkManager owner;
        readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager owner) => this.owner = owner;
        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;
        public void UnregisterNamedMessageHandler(string name) => handlers.Remove(name);

        // The peer's handler for the name gets the sender's id and a copy of the bytes.
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream)
        {
            var peer = owner.Peer(clientId);
            if (!peer || !peer.CustomMessagingManager.handlers.TryGetValue(messageName, out var handler)) return;
            var before = NetworkManager.scope;
            NetworkManager.scope = peer;
            try { handler(owner.LocalClientId, new FastBufferReader(messageStream.ToArray())); }
            finally { NetworkManager.scope = before; }
        }
    }

    public sealed class FastBufferWriter : IDisposable
    {
        readonly List<byte> bytes = new List<byte>();
        /// <summary>
        /// size and allocator are ignored and the buffer grows without limit, while the library's
        /// writer made with only a size cannot grow past it, and its safe writes throw.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator) { }
        public void WriteValueSafe(in int value) => bytes.AddRange(BitConverter.GetBytes(value));
        public void WriteValueSafe(in bool value) => bytes.Add(value ? (byte)1 : (byte)0);
        public void WriteValueSafe(in double value) => bytes.AddRange(BitConverter.GetBytes(value));
        public byte[] ToArray() => bytes.ToArray();
        public void Dispose() { }
    }

    public sealed class FastBufferReader
    {
        readonly byte[] data;
        internal FastBufferReader(byte[] data) => this.data = data;
        public int Length => data.Length;
        public int Position { get; private set; }
        public void ReadValueSafe(out int value) { value = BitConverter.ToInt32(data, Position); Position += sizeof(int); }
        public void ReadValueSafe(out bool value) { value = data[Position] != 0; Position += sizeof(bool); }
        public void ReadValueSafe(out double value) { value = BitConverter.ToDouble(data, Position); Position += sizeof(double); }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        internal NetworkManager manager;
        internal string prefabName;
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }

        /// <summary>
        /// destroyWithScene is ignored and there is no server check, while the library throws when
        /// a client spawns an object.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => Spawn(NetworkManager.Singleton, NetworkManager.Singleton.nextObjectId++);

        void Spawn(NetworkManager by, ulong id)
        {
            manager = by;
            NetworkObjectId = id;
            IsSpawned = true;
            by.spawned[id] = this;
            if (by.IsServer) foreach (var peer in by.peers.Values) Replicate(peer);
        }

        internal void Replicate(NetworkManager peer)
        {
            if (prefabName == null) return;
            var copy = Instantiate(NetworkPrefabs.prefabs[prefabName]).GetComponent<NetworkObject>();
            copy.transform.position = transform.position;
            copy.OwnerClientId = OwnerClientId;
            copy.Spawn(peer, NetworkObjectId);
        }

        // Changes the owner of this object and of its copies on every peer.
        public void ChangeOwnership(ulong newOwnerClientId)
        {
            foreach (var peer in manager.peers.Values.Append(manager))
                if (peer.spawned.TryGetValue(NetworkObjectId, out var copy)) copy.OwnerClientId = newOwnerClientId;
        }

        // The host's despawn also removes the clients' copies.
        void OnDestroy()
        {
            if (!IsSpawned) return;
            manager.spawned.Remove(NetworkObjectId);
            foreach (var peer in manager.peers.Values)
                if (peer.spawned.TryGetValue(NetworkObjectId, out var copy)) Destroy(copy.gameObject);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsOwner => IsSpawned && NetworkObject.OwnerClientId == NetworkObject.manager.LocalClientId;
        public bool IsSpawned => NetworkObject && NetworkObject.IsSpawned;
        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
    }
}
