// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour: a real hierarchy with Unity's activation rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal EngineScene scene;
        internal bool isAsset;
        bool _activeSelf = true;

        public GameObject() : this(null) { }
        public GameObject(string name)
        {
            this.name = name ?? "New Game Object";
            components.Add(new Transform { gameObject = this });
            Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void SetActiveRaw(bool value) => _activeSelf = value;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
        }

        internal void ReplaceTransform(Transform t)
        {
            var old = transform;
            t.gameObject = this;
            components[0] = t;
            t.CopyFrom(old);
        }

        internal Component AddComponentRaw(Type type)
        {
            if (type == typeof(RectTransform)) { if (!(transform is RectTransform)) ReplaceTransform(new RectTransform()); return transform; }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = AddComponentRaw(type);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too, so a component on an inactive parent is found,
            // whereas Unity's GetComponentInParent without arguments skips inactive GameObjects.
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject { get => gameObjectRef; internal set => gameObjectRef = value; }
        public Transform transform => gameObjectRef.transform;
        public string tag => gameObjectRef.tag;
        public override string name { get => gameObjectRef?.name; set => gameObjectRef.name = value; }
        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool awakened, onEnableCalled, started;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => CanStartCoroutine() ? Engine.Coroutines.Start(this, routine, null) : null;
        public Coroutine StartCoroutine(string methodName)
        {
            if (!CanStartCoroutine()) return null;
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return Engine.Coroutines.Start(this, (IEnumerator)m.Invoke(this, null), methodName);
        }
        // As in Unity: a behaviour whose game object is inactive starts no coroutine and logs an error.
        bool CanStartCoroutine()
        {
            if (gameObject.activeInHierarchy) return true;
            Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            return false;
        }
        public void StopCoroutine(Coroutine routine) => Engine.Coroutines.Stop(routine);
        public void StopCoroutine(string methodName) => Engine.Coroutines.Stop(this, methodName);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only constructs the instance and sends no Awake or OnEnable, while Unity's
        /// CreateInstance calls both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
