// Stand-in for Unity's networking (Unity.Netcode). One process plays every peer: each
// NetworkManager is one machine, Singleton is the peer whose code is running, and RunAs runs code
// as another peer. A NetworkObject spawned on the server is known to every peer's SpawnManager.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public static readonly List<NetworkManager> Peers = new();

        // Raised as each peer starts, run as that peer; the networking mod initialises its
        // variables then.
        public static event Action PeerStarted;

        public bool IsServer { get; private set; }

        public bool IsHost { get; private set; }

        public ulong LocalClientId { get; private set; }

        public NetworkSpawnManager SpawnManager { get; } = new();

        public void StartHost()
        {
            IsServer = IsHost = true;
            Singleton = this;
            Join();
        }

        public void StartClient() => Join();

        void Join()
        {
            LocalClientId = (ulong)Peers.Count;
            Peers.Add(this);

            foreach (NetworkObject spawned in Peers[0].SpawnManager.SpawnedObjects.Values)
                SpawnManager.SpawnedObjects[spawned.NetworkObjectId] = spawned;

            RunAs(this, () => PeerStarted?.Invoke());
        }

        public static void RunAs(NetworkManager peer, Action action)
        {
            NetworkManager running = Singleton;
            Singleton = peer;

            try
            {
                action();
            }
            finally
            {
                Singleton = running;
            }
        }
    }

    public class NetworkSpawnManager
    {
        public Dictionary<ulong, NetworkObject> SpawnedObjects { get; } = new();
    }

    public class NetworkObject : MonoBehaviour
    {
        static ulong lastId;

        public ulong NetworkObjectId { get; private set; }

        public bool IsSpawned { get; private set; }

        public void Spawn(bool destroyWithScene = false)
        {
            if (!NetworkManager.Singleton.IsServer)
                throw new InvalidOperationException("Only the server can spawn network objects.");

            NetworkObjectId = ++lastId;
            IsSpawned = true;

            foreach (NetworkManager peer in NetworkManager.Peers)
                peer.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        // Every peer shares the one object, so its manager is the peer whose code is running.
        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public NetworkObject NetworkObject => GetComponent<NetworkObject>();

        public bool IsServer => NetworkManager.IsServer;

        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;

        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
    }

    public struct NetworkObjectReference
    {
        public ulong NetworkObjectId;

        public NetworkObjectReference(NetworkObject networkObject)
        {
            NetworkObjectId = networkObject.NetworkObjectId;
        }

        // Resolves on the running peer; an object that peer does not know gives null.
        public static implicit operator GameObject(NetworkObjectReference reference) =>
            NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(reference.NetworkObjectId, out NetworkObject networkObject)
                ? networkObject.gameObject
                : null;
    }
}
