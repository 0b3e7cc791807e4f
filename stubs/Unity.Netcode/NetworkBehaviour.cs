// Stand-in for the package (Netcode for GameObjects): the base of networked scripts. Its roles come
// from this process's NetworkManager and the NetworkObject it sits on.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkObject _networkObject;
        static readonly RpcTarget _rpcTarget = new();

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public NetworkObject NetworkObject => _networkObject != null ? _networkObject : _networkObject = GetComponentInParent<NetworkObject>(true);

        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;
        public RpcTarget RpcTarget => _rpcTarget;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }

    /// <summary>A script on a spawned object, sent as the object's id and the script's place among
    /// the object's scripts.</summary>
    public struct NetworkBehaviourReference
    {
        readonly NetworkObjectReference _object;
        readonly int _index;

        public NetworkBehaviourReference(NetworkBehaviour behaviour)
        {
            _object = new NetworkObjectReference(behaviour.NetworkObject);
            _index = Array.IndexOf(behaviour.NetworkObject.GetComponentsInChildren<NetworkBehaviour>(true), behaviour);
        }

        public bool TryGet<T>(out T behaviour, NetworkManager networkManager = null) where T : NetworkBehaviour
        {
            behaviour = null;
            if (_index < 0 || !_object.TryGet(out var o, networkManager)) return false;
            var all = o.GetComponentsInChildren<NetworkBehaviour>(true);
            behaviour = _index < all.Length ? all[_index] as T : null;
            return behaviour != null;
        }

        public static implicit operator NetworkBehaviourReference(NetworkBehaviour behaviour) => new NetworkBehaviourReference(behaviour);
    }
}
