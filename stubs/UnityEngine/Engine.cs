// Stand-in for the engine's player loop: object registry, lifecycle messages, the frame loop with a
// fixed step, coroutines and end-of-frame destruction. The host program drives it with Frame(dt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Scripts run in DefaultExecutionOrder order and then in creation order, so scripts with equal
    /// order always run in the same sequence, whereas Unity makes no promise about the order among
    /// them.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> _objects = new();
        static readonly List<Component> _deferred = new();
        static readonly List<(Object obj, float at)> _toDestroy = new();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new();
        static readonly Dictionary<Type, int> _order = new();
        static readonly HashSet<Behaviour> _awoken = new(), _enabled = new(), _started = new();
        static int _deferDepth;
        static float _fixedAccumulator;

        /// <summary>Raised at the start of every frame, before any script runs (input devices update here).</summary>
        public static event Action FrameStarted;

        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }

        internal static void Register(GameObject go) => _objects.Add(go);
        internal static IEnumerable<GameObject> AllObjects() => _objects.Where(o => !o._destroyed).ToArray();

        /// <summary>
        /// Within this scope new components wait: Awake and OnEnable run when the scope ends, once the
        /// scene or clone has all its fields set, as when the engine loads a scene.
        /// </summary>
        public static IDisposable Deferred() { _deferDepth++; return new Scope(); }

        sealed class Scope : IDisposable
        {
            bool _done;
            public void Dispose()
            {
                if (_done) return;
                _done = true;
                if (--_deferDepth > 0) return;
                var list = _deferred.ToArray();
                _deferred.Clear();
                foreach (var c in list) Activate(c);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour) ActivateOrDefer(c);
        }

        /// <summary>Activates at once, or when the open <see cref="Deferred"/> scope ends.</summary>
        static void ActivateOrDefer(Component c)
        {
            if (_deferDepth > 0) _deferred.Add(c); else Activate(c);
        }

        static void Activate(Component c)
        {
            if (c is not Behaviour b || !b.IsAlive || !b.gameObject.activeInHierarchy) return;
            if (_awoken.Add(b)) Send(b, "Awake");
            if (b.IsAlive && b.enabled && b.gameObject.activeInHierarchy && _enabled.Add(b)) Send(b, "OnEnable");
        }

        static void Deactivate(Behaviour b)
        {
            // Here coroutines stop both when enabled is cleared and when the object goes inactive.
            // In Unity, a coroutine keeps running after enabled is set to false, and stops only
            // when its GameObject becomes inactive or the script is destroyed.
            if (b is MonoBehaviour m) m.StopAllCoroutines();
            if (_enabled.Remove(b)) Send(b, "OnDisable");
        }

        internal static void HierarchyActivityChanged(GameObject go, bool nowActive)
        {
            foreach (var t in go.transform.SelfAndDescendants())
                foreach (var c in t.gameObject._components.ToArray())
                    if (c is Behaviour b)
                    {
                        if (nowActive) ActivateOrDefer(b);
                        else if (!b.gameObject.activeInHierarchy) Deactivate(b);
                    }
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) ActivateOrDefer(b);
            else Deactivate(b);
        }

        internal static void DestroyLater(Object obj, float delay = 0f)
        {
            if (obj is not null) _toDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.transform.SelfAndDescendants().Select(t => t.gameObject).ToArray();
                foreach (var g in all) foreach (var c in g._components.OfType<Behaviour>().ToArray()) Deactivate(c);
                foreach (var g in all) foreach (var c in g._components.ToArray()) Kill(c);
                go.transform.SetParentQuiet(null);
                foreach (var g in all) { g._destroyed = true; _objects.Remove(g); }
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is Behaviour b) Deactivate(b);
                Kill(c);
                c.gameObject?._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c is Behaviour b)
            {
                if (_awoken.Remove(b)) Send(b, "OnDestroy");
                _started.Remove(b);
            }
            c._destroyed = true;
        }

        /// <summary>Calls a message method by name, as the engine does; an exception is logged, not thrown.</summary>
        public static void Send(Component target, string method, params object[] args)
        {
            var m = Find(target.GetType(), method, args.Length);
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        /// <summary>Sends a message to every script on the collider's object, and on its rigidbody's if that differs.</summary>
        internal static void SendAll(Component where, string method, object arg)
        {
            var targets = where.gameObject._components.ToList();
            var rb = (where as Collider)?.attachedRigidbody;
            if (rb != null && rb.gameObject != where.gameObject) targets.AddRange(rb.gameObject._components);
            foreach (var c in targets.OfType<Behaviour>().ToArray())
                if (c.isActiveAndEnabled) Send(c, method, arg);
        }

        static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name + "/" + args);
            if (_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return _methods[key] = m;
        }

        static int Order(Type t)
        {
            if (!_order.TryGetValue(t, out var o))
                _order[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        static Behaviour[] Running() => _enabled.Where(b => b.IsAlive && b.gameObject.activeInHierarchy)
            .OrderBy(b => Order(b.GetType())).ThenBy(b => b._id).ToArray();

        /// <summary>One frame of <paramref name="dt"/> simulated seconds.</summary>
        public static void Frame(float dt)
        {
            SceneManager.LoadPending();
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            FrameStarted?.Invoke();

            _fixedAccumulator += Time.deltaTime;
            // Unlike Unity, deltaTime is not capped here. Unity limits it to
            // Time.maximumDeltaTime, a third of a second by default, which also bounds how many
            // FixedUpdate steps one frame runs. Here a long dt runs every fixed step it holds.
            while (_fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                float keep = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in Running()) if (_enabled.Contains(b)) Send(b, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.deltaTime = keep;
            }

            // Scripts that come into the frame after it began get their Start and Update next frame.
            var running = Running();
            foreach (var b in running)
                if (_enabled.Contains(b) && _started.Add(b)) Send(b, "Start");
            foreach (var b in running) if (_enabled.Contains(b) && _started.Contains(b)) Send(b, "Update");
            foreach (var m in running.OfType<MonoBehaviour>())
                foreach (var c in m._coroutines.ToArray())
                {
                    if (c.Frame != Time.frameCount) c.Step();
                    if (c.Done) m._coroutines.Remove(c);
                }
            foreach (var b in running) if (_enabled.Contains(b) && _started.Contains(b)) Send(b, "LateUpdate");

            foreach (var d in _toDestroy.Where(d => d.at <= Time.time).ToArray())
            {
                _toDestroy.Remove(d);
                DestroyNow(d.obj);
            }
        }

        /// <summary>Ends the program's loop: saves what the engine saves on quit.</summary>
        internal static void Quit(int code)
        {
            QuitRequested = true;
            ExitCode = code;
            PlayerPrefs.Save();
        }

        /// <summary>Destroys every object and starts afresh: for tests that build scenes again.</summary>
        public static void Reset()
        {
            foreach (var go in _objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            _objects.Clear(); _toDestroy.Clear(); _deferred.Clear();
            _awoken.Clear(); _enabled.Clear(); _started.Clear();
            QuitRequested = false; ExitCode = 0;
            SceneManager.Reset();
        }
    }
}
