// Stand-in for UnityEngine.Object: destroyed-equals-null, Instantiate as a deep copy, Find, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;

        public virtual string name { get => _name ?? GetType().Name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Cloner.Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Cloner.Clone(original, parent, true, (position, rotation));

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Any target here moves its whole root tree into the persistent scene, while Unity
            // accepts only root GameObjects (or their components) and logs a warning for any
            // other.
            if (go != null) go.transform.root.gameObject.scene = Engine.DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Only components are searched here, so asking for GameObject gives an empty array, while
        /// Unity returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>()
                  .Where(c => !(c is Behaviour b) || b.enabled).ToArray();
    }

    /// <summary>Copies an object the way Unity's serializer does: serialized fields only, references into the copied tree remapped.</summary>
    static class Cloner
    {
        public static T Clone<T>(T original, Transform parent, bool world, (Vector3 pos, Quaternion rot)? pose) where T : Object
        {
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)(Object)original).gameObject;
                var map = new Dictionary<Object, Object>();
                var copy = Engine.Suspended(() => CloneTree(srcGo, map));
                if (parent != null) copy.transform.SetParent(parent, false);
                if (pose.HasValue) { copy.transform.position = pose.Value.pos; copy.transform.rotation = pose.Value.rot; }
                foreach (var (s, d) in map.ToList()) if (d is Component) CopyFields(s, d, map);
                Engine.Activate(copy);
                return (T)map[original];
            }
            if (original is Material material) return (T)(Object)new Material(material);
            var clone = (T)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, clone, new Dictionary<Object, Object>());
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name == null ? null : src.name + (src.transform.parent == null ? "(Clone)" : ""));
            dst.SetActiveRaw(src.activeSelf);
            dst.layer = src.layer;
            map[src] = dst;
            foreach (var c in src.components)
            {
                Component nc;
                if (c is Transform t)
                {
                    if (t is RectTransform) dst.ReplaceTransform(new RectTransform());
                    nc = dst.transform;
                    var nt = (Transform)nc;
                    nt.localPosition = t.localPosition; nt.localRotation = t.localRotation; nt.localScale = t.localScale;
                    if (t is RectTransform rt) ((RectTransform)nt).CopyRect(rt);
                }
                else nc = dst.AddComponentRaw(c.GetType());
                map[c] = nc;
            }
            foreach (Transform child in src.transform)
                CloneTree(child.gameObject, map).transform.SetParent(dst.transform, false);
            return dst;
        }

        static readonly Dictionary<Type, FieldInfo[]> Fields = new();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (Fields.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!fi.IsInitOnly && !fi.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(fi.FieldType)
                        && (fi.IsPublic || fi.IsDefined(typeof(SerializeField))))
                        list.Add(fi);
            return Fields[type] = list.ToArray();
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                if (TryCopy(f.GetValue(src), f.FieldType, map, out var v)) f.SetValue(dst, v);
        }

        static bool TryCopy(object v, Type type, Dictionary<Object, Object> map, out object result)
        {
            result = v;
            switch (v)
            {
                case null: return true;
                case Object o: result = map.TryGetValue(o, out var m) ? m : o; return true;
                case string _: return true;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), null, map, out var e)) arr.SetValue(e, i);
                    result = arr; return true;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) { TryCopy(item, null, map, out var e); nl.Add(e); }
                    result = nl; return true;
            }
            var vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || vt.IsValueType) return true;
            if (vt.Assembly == typeof(object).Assembly) return false;
            if (!vt.IsDefined(typeof(SerializableAttribute), false) || vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null)
                return false;
            result = Activator.CreateInstance(vt, true);
            CopyFields(v, result, map);
            return true;
        }
    }
}
