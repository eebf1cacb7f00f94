// Stand-in for UnityEngine.Events: UnityEvent and UnityEvent<T0> with runtime listeners and inspector-style
// ("persistent") listeners kept as (target, method name) so that Object.Instantiate remaps them to the clone.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>One inspector-wired call: a method of the target, by name, with no argument or the event's one.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal readonly List<Delegate> runtime = new List<Delegate>();

        /// <summary>Wires a call as the inspector does; it is copied (and its target remapped) by Instantiate.</summary>
        public void AddPersistentListener(Object target, string methodName) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        /// <summary>Removes the listeners added from code; inspector-wired ones stay, as in Unity.</summary>
        public void RemoveAllListeners() => runtime.Clear();

        internal void InvokePersistent(Type argType, object arg)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                var method = Find(call.target.GetType(), call.methodName, argType);
                if (method == null) { Debug.LogWarning($"Missing method {call.target.GetType().Name}.{call.methodName} for an event listener"); continue; }
                var args = method.GetParameters().Length == 0 ? null : new[] { arg };
                method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        static MethodInfo Find(Type type, string name, Type argType)
        {
            MethodInfo none = null;
            for (var t = type; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (argType != null && ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType)) return m;
                    if (ps.Length == 0 && none == null) none = m;
                }
            return none;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void RemoveListener(UnityAction call) => runtime.RemoveAll(d => d.Equals(call));
        public void Invoke()
        {
            InvokePersistent(null, null);
            foreach (UnityAction a in runtime.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void RemoveListener(UnityAction<T0> call) => runtime.RemoveAll(d => d.Equals(call));
        public void Invoke(T0 arg0)
        {
            InvokePersistent(typeof(T0), arg0);
            foreach (UnityAction<T0> a in runtime.ToArray()) a(arg0);
        }
    }
}
