// Stand-in for the package (Netcode for GameObjects): an object the server spawns. Spawning gives it
// an id and an owner and calls OnNetworkSpawn on its scripts; despawning calls OnNetworkDespawn.
// Spawned objects live in this process only.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool DestroyWithScene { get; private set; }

        public bool IsOwner => IsSpawned && NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnFor(NetworkManager.ServerClientId, false, destroyWithScene);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnFor(clientId, true, destroyWithScene);

        void SpawnFor(ulong owner, bool player, bool destroyWithScene)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer) throw new InvalidOperationException("Only the server can spawn network objects");
            if (IsSpawned) throw new InvalidOperationException("Object is already spawned");
            SpawnHere(nm, owner, player, destroyWithScene);
        }

        /// <summary>Spawns in this process; objects placed in a scene spawn so on every side.</summary>
        internal void SpawnHere(NetworkManager nm, ulong owner, bool player, bool destroyWithScene)
        {
            OwnerClientId = owner;
            DestroyWithScene = destroyWithScene;
            NetworkObjectId = nm.AddSpawned(this);
            IsSpawned = true;
            if (player && nm.ConnectedClients.TryGetValue(owner, out var client)) client.PlayerObject = this;
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>(true)) b.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer) throw new InvalidOperationException("Only the server can despawn network objects");
            if (!IsSpawned) throw new InvalidOperationException("Object is not spawned");
            Unspawn();
            if (destroy) Destroy(gameObject);
        }

        internal void Unspawn()
        {
            if (!IsSpawned) return;
            // Still spawned and owned while its scripts hear of it, as in the package.
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>(true)) b.OnNetworkDespawn();
            IsSpawned = false;
            NetworkManager.Singleton?.RemoveSpawned(this);
        }

        // Destroying a spawned object despawns it, as the package does.
        void OnDestroy() => Unspawn();

        public static implicit operator NetworkObjectReference(NetworkObject o) => new NetworkObjectReference(o);
    }

    public struct NetworkObjectReference
    {
        public NetworkObjectReference(NetworkObject o) { NetworkObjectId = o.NetworkObjectId; }

        public ulong NetworkObjectId { get; }

        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            networkObject = null;
            var nm = networkManager ?? NetworkManager.Singleton;
            return nm != null && nm.TryGetSpawned(NetworkObjectId, out networkObject);
        }
    }
}
