// Stand-in for the engine (UnityEngine.SceneManagement): the host registers each scene by name with
// the code that builds it; loading one destroys what isn't kept across loads and builds the new one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        static int _next;
        internal readonly int handle;
        public string name { get; }
        public bool IsValid() => handle != 0;

        internal Scene(string name) { this.name = name; handle = ++_next; }

        internal static readonly Scene DontDestroy = new("DontDestroyOnLoad");

        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> _builders = new();
        static Scene _active;
        static string _pending;

        /// <summary>The scene new objects belong to: the active one, or the one being built.</summary>
        internal static Scene LoadingScene { get; private set; }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Registers a scene by name with the code that builds its objects (the host's part).</summary>
        public static void Register(string name, Action build) => _builders[name] = build;
        public static bool IsRegistered(string name) => name != null && _builders.ContainsKey(name);

        public static Scene GetActiveScene() => _active;

        /// <summary>Loads the scene at the start of the next frame, as the engine does.</summary>
        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);

        public static void LoadScene(string name, LoadSceneMode mode)
        {
            if (!IsRegistered(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            _pending = name;
        }

        internal static void LoadPending()
        {
            if (_pending == null) return;
            var name = _pending;
            _pending = null;
            LoadNow(name);
        }

        /// <summary>Loads a scene at once: destroys the objects of other scenes, then builds this one.</summary>
        public static void LoadNow(string name)
        {
            foreach (var go in Engine.AllObjects().Where(g => g.transform.parent == null && g._scene != Scene.DontDestroy).ToArray())
                Engine.DestroyNow(go);
            _active = LoadingScene = new Scene(name);
            using (Engine.Deferred()) _builders[name]();
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }

        internal static void Reset() { _pending = null; _active = LoadingScene = default; }
    }
}
