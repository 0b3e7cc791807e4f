// Stand-in for the package (Netcode for GameObjects): the session of this process. It starts a host
// or a client over UnityTransport's real socket, keeps the connected clients and the spawned objects,
// and raises the connect and disconnect callbacks on the main thread, once per frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public sealed class NetworkClient
    {
        public ulong ClientId { get; internal set; }
        public NetworkObject PlayerObject { get; internal set; }
    }

    public sealed class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }

        readonly Dictionary<ulong, NetworkClient> _clients = new();
        readonly Dictionary<ulong, NetworkObject> _spawned = new();
        ulong _lastObjectId;

        public NetworkSceneManager SceneManager { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public NetworkClient LocalClient { get; private set; }
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => _clients;
        public IReadOnlyList<ulong> ConnectedClientsIds => _clients.Keys.ToList();

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        internal UnityTransport Transport => GetComponent<UnityTransport>();
        internal NetworkObject[] Spawned => _spawned.Values.ToArray();

        void Awake()
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
            SceneManager = new NetworkSceneManager(this);
            Engine.FrameStarted += Poll;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        }

        void OnDestroy()
        {
            Shutdown();
            Engine.FrameStarted -= Poll;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        /// <summary>Binds the transport's socket; false when it can't (the port is taken).</summary>
        public bool StartHost()
        {
            if (IsListening || !Transport.StartServer(SceneNow())) return false;
            IsServer = IsListening = IsConnectedClient = true;
            LocalClientId = ServerClientId;
            _clients[ServerClientId] = LocalClient = new NetworkClient { ClientId = ServerClientId };
            SpawnSceneObjects();
            OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }

        /// <summary>Starts connecting; the outcome comes later through the callbacks.</summary>
        public bool StartClient()
        {
            if (IsListening || !Transport.StartClient()) return false;
            IsListening = true;
            LocalClientId = 0;
            LocalClient = new NetworkClient();
            return true;
        }

        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening) return;
            foreach (var o in Spawned) { o.Unspawn(); Destroy(o.gameObject); }
            IsServer = IsListening = IsConnectedClient = false;
            _clients.Clear();
            LocalClient = null;
            LocalClientId = 0;
            Transport?.Shutdown();
        }

        public void DisconnectClient(ulong clientId)
        {
            // A client calling this gets NotSupportedException in this stub, while the package
            // throws its own NotServerException for the same call.
            if (!IsServer) throw new NotSupportedException("Only the server can disconnect clients");
            Transport.Disconnect(clientId);
            Drop(clientId);
        }

        void Drop(ulong clientId)
        {
            if (!_clients.Remove(clientId)) return;
            // The client's objects go with it.
            foreach (var o in Spawned.Where(o => o.OwnerClientId == clientId)) o.Despawn();
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        /// <summary>Handles what the transport received since the last frame.</summary>
        void Poll()
        {
            if (!IsListening) return;
            var transport = Transport;
            transport.Poll();
            while (IsListening && transport.TryNext(out var e))
                switch (e.Kind)
                {
                    case UnityTransport.EventKind.Joined:
                        _clients[e.ClientId] = new NetworkClient { ClientId = e.ClientId };
                        OnClientConnectedCallback?.Invoke(e.ClientId);
                        if (_clients.ContainsKey(e.ClientId))
                            SceneManager.Raise(SceneEventType.SynchronizeComplete, e.ClientId);
                        break;
                    case UnityTransport.EventKind.Left:
                        Drop(e.ClientId);
                        break;
                    case UnityTransport.EventKind.Accepted:
                        LocalClientId = LocalClient.ClientId = e.ClientId;
                        _clients[e.ClientId] = LocalClient;
                        IsConnectedClient = true;
                        SpawnSceneObjects();
                        Follow(e.Text);
                        OnClientConnectedCallback?.Invoke(e.ClientId);
                        break;
                    case UnityTransport.EventKind.Scene:
                        Follow(e.Text);
                        break;
                    case UnityTransport.EventKind.Lost:
                        OnClientDisconnectCallback?.Invoke(LocalClientId);
                        Shutdown();
                        break;
                }
        }

        // A client loads the scene its server is in.
        static void Follow(string scene)
        {
            if (scene != SceneNow() && UnityEngine.SceneManagement.SceneManager.IsRegistered(scene))
                UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        }

        static string SceneNow() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        // The objects placed in the scene spawn with it.
        void SpawnSceneObjects()
        {
            foreach (var o in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
                if (!o.IsSpawned && o.gameObject.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene())
                    o.SpawnHere(this, ServerClientId, false, true);
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (IsConnectedClient) SpawnSceneObjects();
            if (!IsServer) return;
            Transport.HostScene = scene.name;
            SceneManager.SceneLoaded(scene);
        }

        internal ulong AddSpawned(NetworkObject o)
        {
            _spawned[++_lastObjectId] = o;
            return _lastObjectId;
        }

        internal void RemoveSpawned(NetworkObject o)
        {
            _spawned.Remove(o.NetworkObjectId);
            foreach (var c in _clients.Values) if (ReferenceEquals(c.PlayerObject, o)) c.PlayerObject = null;
        }

        internal bool TryGetSpawned(ulong id, out NetworkObject o) => _spawned.TryGetValue(id, out o);
    }
}
