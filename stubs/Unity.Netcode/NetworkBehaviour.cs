// Stand-in for the package (Netcode for GameObjects): the base of networked scripts. Its roles come
// from this process's NetworkManager and the NetworkObject it sits on.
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
}
