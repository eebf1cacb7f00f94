// The player loop of the engine stand-in: lifecycle messages by reflection, game time, scenes, coroutines and a
// single-thread SynchronizationContext, all stepped by Engine.Tick from the host or a test.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal sealed class EngineScene
    {
        public readonly string name;
        public EngineScene(string name) { this.name = name; }
    }

    public static class Engine
    {
        /// <summary>Game seconds that one Tick advances.</summary>
        public static float FrameTime = 1f / 30f;

        static readonly List<GameObject> All = new List<GameObject>();
        static readonly List<GameObject> Pending = new List<GameObject>();
        static readonly List<Behaviour> Enabled = new List<Behaviour>();
        static readonly List<Behaviour> PendingStart = new List<Behaviour>();
        static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly List<(float at, Object obj)> TimedDestroys = new List<(float, Object)>();
        static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> Operations = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        static int _suspend;

        internal static readonly EngineScene DontDestroyScene = new EngineScene("DontDestroyOnLoad");
        internal static EngineScene ActiveScene = new EngineScene("Boot");
        internal static readonly CoroutineRunner Coroutines = new CoroutineRunner();
        static readonly MainThreadContext Context = new MainThreadContext();

        /// <summary>Per-frame hooks for the other stand-ins (physics, navigation, tweens, Rx frame streams).</summary>
        public static event Action FixedUpdated, Updated, LateUpdated, Resetting;

        /// <summary>The network stand-in's state: whether requests to the outside answer (WWW, PlayFab, ads).</summary>
        public static bool Online = true;

        public static string ActiveSceneName => ActiveScene.name;
        public static bool QuitRequested { get; internal set; }

        public static void EnsureContext()
        {
            if (SynchronizationContext.Current != Context) SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>Registers the builder that makes a scene's objects when the game loads that scene by name.</summary>
        public static void RegisterScene(string name, Action build) => SceneBuilders[name] = build;

        /// <summary>Runs a builder with lifecycle messages held back, then sends Awake/OnEnable in creation order, like a scene load.</summary>
        public static void Build(Action build)
        {
            EnsureContext();
            Suspended(() => { build(); return 0; });
            FlushPending();
        }

        /// <summary>Marks an object tree as an asset (a prefab): it gets no messages, is not found and survives scene loads.</summary>
        public static T MakeAsset<T>(T obj) where T : Object
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.isAsset = true;
            return obj;
        }

        /// <summary>Destroys every object and clears the loop's state, for a fresh world.</summary>
        public static void Reset()
        {
            EnsureContext();
            foreach (var go in All.ToList()) if (go.transform.parent == null) DestroyNow(go);
            All.Clear(); Pending.Clear(); Enabled.Clear(); PendingStart.Clear(); DestroyQueue.Clear(); TimedDestroys.Clear();
            Operations.Clear(); SceneBuilders.Clear(); Coroutines.Clear(); Context.Clear();
            ActiveScene = new EngineScene("Boot");
            Time.Reset();
            QuitRequested = false;
            Raise(Resetting);
        }

        public static void Tick(int frames = 1)
        {
            EnsureContext();
            for (var i = 0; i < frames; i++) Frame();
        }

        /// <summary>Ticks until the given game seconds have passed.</summary>
        public static void Advance(float seconds)
        {
            var end = Time.time + seconds - FrameTime * 0.5f;
            do Tick(); while (Time.time < end);
        }

        static void Frame()
        {
            Time.Step(FrameTime);
            foreach (var b in PendingStart.ToList())
            {
                PendingStart.Remove(b);
                if (!b.started && IsRunning(b)) { b.started = true; Send(b, "Start"); }
            }
            // Each Tick runs exactly one FixedUpdate, using the same time step as the frame,
            // whereas Unity runs FixedUpdate zero or more times per frame on its own fixed step.
            SendAll("FixedUpdate");
            Raise(FixedUpdated);
            SendAll("Update");
            Raise(Updated);
            Context.Pump();
            Coroutines.Step();
            SendAll("LateUpdate");
            Raise(LateUpdated);
            foreach (var op in Operations.ToList()) if (op.Step()) Operations.Remove(op);
            foreach (var t in TimedDestroys.Where(t => t.at <= Time.time).ToList()) { TimedDestroys.Remove(t); DestroyQueue.Add(t.obj); }
            foreach (var o in DestroyQueue.ToList()) DestroyNow(o);
            DestroyQueue.Clear();
            Input.EndFrame();
        }

        /// <summary>Calls each hook on its own, logging its exception, so one failing stand-in does not stop the frame.</summary>
        static void Raise(Action hooks)
        {
            if (hooks == null) return;
            foreach (Action hook in hooks.GetInvocationList())
                try { hook(); }
                catch (Exception e) { Debug.LogException(e); }
        }

        static bool IsRunning(Behaviour b) => !b.destroyed && b.onEnableCalled && b.gameObject.activeInHierarchy;

        static void SendAll(string message)
        {
            foreach (var b in Enabled.ToArray())
                if (IsRunning(b) && b.started && Method(b.GetType(), message) != null) Send(b, message);
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            var m = Method(c.GetType(), message);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Sends a message to every running behaviour on a GameObject, as Unity's SendMessage and physics callbacks do.</summary>
        public static void SendMessage(GameObject go, string message, params object[] args)
        {
            // A game object with no running behaviour that has the method gets nothing here and no
            // error is logged, unlike Unity's default SendMessage, which logs an error when it
            // finds no receiver.
            foreach (var b in go.components.OfType<Behaviour>().ToArray())
                if (IsRunning(b)) Send(b, message, args);
        }

        static MethodInfo Method(Type type, string name)
        {
            if (Messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name);
            return Messages[(type, name)] = m;
        }

        internal static IEnumerable<GameObject> LiveObjects() => All.Where(g => !g.isAsset && !g.destroyed);

        internal static void Register(GameObject go)
        {
            go.scene = ActiveScene;
            All.Add(go);
            if (_suspend > 0) Pending.Add(go);
        }

        internal static T Suspended<T>(Func<T> f)
        {
            _suspend++;
            try { return f(); }
            finally { _suspend--; }
        }

        internal static void FlushPending()
        {
            if (_suspend > 0) return;
            while (Pending.Count > 0)
            {
                var list = Pending.ToList();
                Pending.Clear();
                foreach (var go in list)
                    if (!go.isAsset && go.activeInHierarchy)
                        foreach (var b in go.components.OfType<Behaviour>().ToArray()) Wake(b);
            }
        }

        internal static void Activate(GameObject root) => FlushPending();

        internal static void ComponentAdded(Component c)
        {
            var go = c.gameObject;
            if (_suspend > 0) { if (!Pending.Contains(go)) Pending.Add(go); return; }
            if (c is Behaviour b && !go.isAsset && go.activeInHierarchy) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awakened) { b.awakened = true; Send(b, "Awake"); }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Enabled.Add(b);
                if (!b.started && !PendingStart.Contains(b)) PendingStart.Add(b);
                Send(b, "OnEnable");
            }
        }

        static void Sleep(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Enabled.Remove(b);
            Send(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (_suspend > 0 || b.gameObject.isAsset) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }

        internal static void ActiveChanged(GameObject go, bool becameActive)
        {
            if (go.isAsset) return;
            if (_suspend > 0) { if (becameActive && !Pending.Contains(go)) Pending.Add(go); return; }
            Walk(go, becameActive);
        }

        /// <summary>The object whose activity changed, then its children that are active themselves.</summary>
        static void Walk(GameObject go, bool activate)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToArray())
                if (activate) Wake(b); else Sleep(b);
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Walk(child.gameObject, activate);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            if (t > 0f) TimedDestroys.Add((Time.time + t, obj));
            else if (!DestroyQueue.Contains(obj)) DestroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                    foreach (var c in go.components.ToArray()) DestroyComponent(c);
                    go.transform.parent?.children.Remove(go.transform);
                    go.destroyed = true;
                    All.Remove(go);
                    break;
                // Destroying a Transform here destroys its whole GameObject, whereas Unity refuses
                // to destroy a Transform and logs an error instead.
                case Transform t: DestroyNow(t.gameObject); break;
                case Component c: DestroyComponent(c); c.gameObject.components.Remove(c); break;
                default: obj.destroyed = true; break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Sleep(b);
                if (b.awakened) Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- scenes ----

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            if (!SceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation(() => LoadSceneNow(name, build));
            Operations.Add(op);
            return op;
        }

        static void LoadSceneNow(string name, Action build)
        {
            foreach (var go in All.Where(g => g.transform.parent == null && !g.isAsset && g.scene != DontDestroyScene).ToList())
                DestroyNow(go);
            ActiveScene = new EngineScene(name);
            Time.SceneLoaded();
            Build(build);
        }

        internal static Coroutine StartRoutine(System.Collections.IEnumerator routine) => Coroutines.Start(null, routine, null);
        internal static void StopRoutine(Coroutine routine) => Coroutines.Stop(routine);

        /// <summary>The single-thread context that async methods resume on; pumped once per frame.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (_queue) _queue.Enqueue((d, state)); }
            /// <summary>
            /// Send runs the callback at once on the calling thread, whereas Unity's context, when
            /// called off the main thread, queues the callback and blocks until the main thread has
            /// run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public void Clear() { lock (_queue) _queue.Clear(); }
            public void Pump()
            {
                int n;
                lock (_queue) n = _queue.Count;
                for (var i = 0; i < n; i++)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (_queue) item = _queue.Dequeue();
                    try { item.d(item.s); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
