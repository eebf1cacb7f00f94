// Replacement for Lean.Pool's LeanPool: Spawn reuses a despawned copy of the same prefab or instantiates one;
// Despawn (at once or after a delay in game time) deactivates the copy and keeps it for reuse.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lean.Pool
{
    public static class LeanPool
    {
        static readonly Dictionary<GameObject, GameObject> PrefabOf = new Dictionary<GameObject, GameObject>();
        static readonly Dictionary<GameObject, Stack<GameObject>> Despawned = new Dictionary<GameObject, Stack<GameObject>>();
        static readonly List<(float at, GameObject clone)> Delayed = new List<(float, GameObject)>();
        static GameObject _holder;

        static LeanPool()
        {
            Engine.Updated += () =>
            {
                foreach (var d in Delayed.Where(d => d.at <= Time.time).ToList()) { Delayed.Remove(d); DespawnNow(d.clone); }
            };
            Engine.Resetting += () => { PrefabOf.Clear(); Despawned.Clear(); Delayed.Clear(); _holder = null; };
        }

        public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent = null) where T : Component =>
            Spawn(prefab.gameObject, position, rotation, parent).GetComponent<T>();

        /// <summary>Position and rotation are local to the parent (world ones without a parent). A reused copy is
        /// moved and reparented before it is reactivated; a new one gets its pose before its Awake/OnEnable.</summary>
        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var clone = Take(prefab);
            if (clone == null)
            {
                clone = Engine.Suspended(() =>
                {
                    var c = Object.Instantiate(prefab, parent);
                    c.transform.localPosition = position;
                    c.transform.localRotation = rotation;
                    return c;
                });
                Engine.FlushPending();
                PrefabOf[clone] = prefab;
                return clone;
            }
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = position;
            clone.transform.localRotation = rotation;
            clone.SetActive(true);
            return clone;
        }

        static GameObject Take(GameObject prefab)
        {
            if (!Despawned.TryGetValue(prefab, out var stack)) return null;
            while (stack.Count > 0)
            {
                var c = stack.Pop();
                if (c != null) return c;
            }
            return null;
        }

        public static void Despawn(Component clone, float delay = 0) { if (clone != null) Despawn(clone.gameObject, delay); }

        /// <summary>A copy that no pool spawned is destroyed instead, as Lean Pool does.</summary>
        public static void Despawn(GameObject clone, float delay = 0)
        {
            if (clone == null) return;
            if (delay > 0) Delayed.Add((Time.time + delay, clone));
            else DespawnNow(clone);
        }

        static void DespawnNow(GameObject clone)
        {
            if (clone == null) return;
            if (!PrefabOf.TryGetValue(clone, out var prefab)) { Debug.LogWarning($"{clone.name} wasn't spawned from a pool; it is destroyed instead"); Object.Destroy(clone); return; }
            if (!Despawned.TryGetValue(prefab, out var stack)) Despawned[prefab] = stack = new Stack<GameObject>();
            if (stack.Contains(clone)) return;
            clone.SetActive(false);
            if (_holder == null) _holder = new GameObject("LeanPool");
            clone.transform.SetParent(_holder.transform, false);
            stack.Push(clone);
        }
    }
}
