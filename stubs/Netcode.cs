// Stand-in for Unity Netcode for GameObjects: one host in one process, server and client 0 at once,
// owning every object. An RPC is a plain method call; nothing goes over a network.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// IsServer, IsClient and IsOwner are fixed at true here; in Netcode they depend on whether the
    /// running instance is a server or a client and, for IsOwner, on which client owns the object.
    /// </summary>
    public class ServerRpcAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public class NetworkManager
    {
        public static NetworkManager Singleton = new NetworkManager();

        public ulong LocalClientId => 0;
        public NetworkSpawnManager SpawnManager = new NetworkSpawnManager();
    }

    public class NetworkSpawnManager
    {
        public Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        internal Dictionary<ulong, NetworkObject> playerObjects = new Dictionary<ulong, NetworkObject>();
        internal ulong lastId;

        public NetworkObject GetPlayerNetworkObject(ulong clientId) => playerObjects.GetValueOrDefault(clientId);

        public NetworkObject InstantiateAndSpawn(NetworkObject networkPrefab)
        {
            var networkObject = UnityEngine.Object.Instantiate(networkPrefab.gameObject).GetComponent<NetworkObject>();
            networkObject.Spawn();
            return networkObject;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId;

        // Registers it under a new id, then tells its NetworkBehaviours
        public void Spawn()
        {
            var spawnManager = NetworkManager.Singleton.SpawnManager;
            NetworkObjectId = ++spawnManager.lastId;
            spawnManager.SpawnedObjects.Add(NetworkObjectId, this);
            foreach (var component in gameObject.components.ToArray())
            {
                (component as NetworkBehaviour)?.OnNetworkSpawn();
            }
        }

        public void SpawnAsPlayerObject(ulong clientId)
        {
            NetworkManager.Singleton.SpawnManager.playerObjects[clientId] = this;
            Spawn();
        }

        public void Despawn()
        {
            NetworkManager.Singleton.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            Destroy(gameObject);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => true;
        public bool IsClient => true;
        public bool IsOwner => true;

        public virtual void OnNetworkSpawn() { }
    }
}

namespace Unity.Netcode.Components
{
    /// <summary>
    /// Empty here, while in Netcode it keeps the Rigidbody in step across the network.
    /// </summary>
    public class NetworkRigidbody : UnityEngine.MonoBehaviour { }
}
