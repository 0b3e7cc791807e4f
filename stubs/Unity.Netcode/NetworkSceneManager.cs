// Stand-in for the package (Netcode for GameObjects): scene loading for a session. The server loads
// the scene, tells the connected processes to load it too, and raises the scene events per client.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public enum SceneEventType { LoadComplete, SynchronizeComplete }

    public sealed class SceneEvent
    {
        public SceneEventType SceneEventType;
        public ulong ClientId;
    }

    public sealed class NetworkSceneManager
    {
        public delegate void SceneEventDelegate(SceneEvent sceneEvent);

        readonly NetworkManager _nm;
        string _loading;

        internal NetworkSceneManager(NetworkManager nm) { _nm = nm; }

        public event SceneEventDelegate OnSceneEvent;

        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!_nm.IsServer) throw new InvalidOperationException("Only the server can load network scenes");
            SceneManager.LoadScene(sceneName, loadSceneMode);
            _loading = sceneName;
            // Spawned objects that don't go with their scene are kept across the load.
            foreach (var o in _nm.Spawned.Where(o => !o.DestroyWithScene)) UnityEngine.Object.DontDestroyOnLoad(o.gameObject);
            _nm.Transport.SendToAll("scene " + sceneName);
        }

        /// <summary>Called by the NetworkManager after the engine loaded a scene.</summary>
        internal void SceneLoaded(Scene scene)
        {
            if (scene.name != _loading) return;
            _loading = null;
            foreach (var o in _nm.Spawned.Where(o => !o.DestroyWithScene)) o.gameObject.SetScene(scene);
            foreach (var id in _nm.ConnectedClientsIds.ToArray()) Raise(SceneEventType.LoadComplete, id);
        }

        internal void Raise(SceneEventType type, ulong clientId) =>
            OnSceneEvent?.Invoke(new SceneEvent { SceneEventType = type, ClientId = clientId });
    }
}
