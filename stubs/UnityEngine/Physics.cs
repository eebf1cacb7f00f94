// Stand-in for UnityEngine.Physics, RaycastHit and LayerMask: each fixed step moves the bodies, pushes solid shapes apart and
// sends OnTriggerEnter/Stay/Exit; Raycast tests the same shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A collider's world shape: a box (center a, half extents h, rotation q) or a capsule (segment a-b, radius r; a sphere when a == b).</summary>
    internal struct Shape
    {
        public bool box;
        public Vector3 a, b, h, min, max;
        public float r;
        public Quaternion q;

        public static Shape Capsule(Vector3 a, Vector3 b, float r)
        {
            var e = Vector3.one * r;
            return new Shape { a = a, b = b, r = r, min = Lo(a, b) - e, max = Hi(a, b) + e };
        }

        public static Shape Box(Vector3 c, Vector3 h, Quaternion q)
        {
            var e = Abs(q * new Vector3(h.x, 0, 0)) + Abs(q * new Vector3(0, h.y, 0)) + Abs(q * new Vector3(0, 0, h.z));
            return new Shape { box = true, a = c, b = c, h = h, q = q, min = c - e, max = c + e };
        }

        /// <summary>The nearest point to p of the solid box, or of the capsule's segment.</summary>
        public Vector3 Core(Vector3 p)
        {
            if (box)
            {
                var l = Quaternion.Inverse(q) * (p - a);
                return a + q * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            }
            var ab = b - a;
            var d = ab.sqrMagnitude;
            return d < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / d);
        }

        public bool Bounds(in Shape o) => min.x <= o.max.x && o.min.x <= max.x && min.y <= o.max.y && o.min.y <= max.y && min.z <= o.max.z && o.min.z <= max.z;

        internal static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        internal static Vector3 Axis(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;
        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        static Vector3 Lo(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        static Vector3 Hi(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    /// <summary>Whether a query hits triggers: UseGlobal does, as Unity's default Queries Hit Triggers setting.</summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        /// <summary>The project's layers: Unity's "Default" and "Ignore Raycast", and the game's "FallingFloor".</summary>
        static readonly Dictionary<string, int> Layers = new Dictionary<string, int> { ["Default"] = 0, ["Ignore Raycast"] = 2, ["FallingFloor"] = 8 };
        public static int NameToLayer(string layerName) => layerName != null && Layers.TryGetValue(layerName, out var l) ? l : -1;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int value) => new LayerMask { m_Mask = value };
    }

    /// <summary>
    /// One step per frame, after FixedUpdate: bodies integrate, then every pair of enabled colliders on active objects with at
    /// least one Rigidbody, not on the same Rigidbody and not ignored, is tested. Trigger pairs get OnTriggerEnter/Stay, sent to
    /// both objects and their bodies' objects; a pair that stops overlapping for any reason (moved apart, collider disabled,
    /// object deactivated or destroyed, no longer a trigger) gets OnTriggerExit on the next step, sent to whichever side can
    /// still receive it. Solid pairs with a non-kinematic body are pushed apart along the contact normal by inverse mass, and
    /// the velocity into the contact is removed; no OnCollision* messages (the game declares none). Layers collide unless the
    /// project's layer collision matrix (IgnoreLayerCollision) separates them.
    /// Boxes meet other boxes as their world-aligned bounds; box against sphere or capsule uses the rotated box.
    /// </summary>
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        static readonly Vector3 Gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<long> Ignored = new HashSet<long>();
        static readonly HashSet<int> IgnoredLayers = new HashSet<int>();
        static Dictionary<long, (Collider a, Collider b)> _touching = new Dictionary<long, (Collider, Collider)>();

        static readonly List<Component> Parts = new List<Component>();

        static Physics()
        {
            Engine.FixedUpdated += Step;
            Engine.Resetting += () => { Ignored.Clear(); IgnoredLayers.Clear(); _touching.Clear(); Parts.Clear(); };
        }
        /// <summary>Every Collider and Rigidbody made registers here; the destroyed ones drop out as the list is read.</summary>
        internal static void Register(Component part) => Parts.Add(part);

        /// <summary>The layer collision matrix of the project's physics settings.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
            if (ignore) IgnoredLayers.Add(key); else IgnoredLayers.Remove(key);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) Ignored.Add(Key(collider1, collider2)); else Ignored.Remove(Key(collider1, collider2));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore);
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        /// <summary>Fills results nearest first and answers how many were written.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask)
        {
            var hits = Cast(origin, direction, maxDistance, layerMask);
            var n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        static bool InMask(Collider c, int mask) => (mask & 1 << c.gameObject.layer) != 0;
        static long Key(Collider a, Collider b) => a.id < b.id ? (long)a.id << 32 | (uint)b.id : (long)b.id << 32 | (uint)a.id;

        /// <summary>Enabled colliders on active objects (triggers too, as Unity's queries hit them); collects the active bodies on the way.</summary>
        static List<Collider> Colliders(List<Rigidbody> bodies)
        {
            var list = new List<Collider>();
            Parts.RemoveAll(p => p.destroyed);
            foreach (var p in Parts)
                if (!p.gameObject.isAsset && p.gameObject.activeInHierarchy)
                    if (p is Collider c) { if (c.enabled) list.Add(c); }
                    else bodies?.Add((Rigidbody)p);
            return list;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool hitTriggers = true)
        {
            var hits = new List<RaycastHit>();
            var d = direction.normalized;
            if (d == Vector3.zero) return hits;
            foreach (var c in Colliders(null))
            {
                if (!InMask(c, layerMask) || c.isTrigger && !hitTriggers) continue;
                var t = Ray(c.World(), origin, d);
                if (t >= 0f && t <= maxDistance) hits.Add(new RaycastHit { collider = c, point = origin + d * t, distance = t });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        static void Step()
        {
            var dt = Time.deltaTime;
            var bodies = new List<Rigidbody>();
            var colliders = Colliders(bodies);
            foreach (var b in bodies) b.Step(dt, Gravity);

            var items = colliders.Select(c => new Entry(c)).OrderBy(x => x.s.min.x).ToArray();
            var now = new Dictionary<long, (Collider, Collider)>();
            var events = new List<(string, Collider, Collider)>();
            for (var i = 0; i < items.Length; i++)
                for (var j = i + 1; j < items.Length && items[j].s.min.x <= items[i].s.max.x; j++)
                    if (items[i].s.Bounds(items[j].s)) Pair(ref items[i], ref items[j], now, events);
            foreach (var kv in _touching)
                if (!now.ContainsKey(kv.Key)) events.Add(("OnTriggerExit", kv.Value.a, kv.Value.b));
            _touching = now;
            foreach (var (message, a, b) in events) { Notify(message, a, b); Notify(message, b, a); }
        }

        struct Entry
        {
            public Collider c; public Rigidbody body; public int pushes; public Shape s;
            public Entry(Collider c) { this.c = c; body = c.attachedRigidbody; pushes = body?.pushes ?? 0; s = c.World(); }
        }

        /// <summary>The entry's shape, taken again when an earlier pair of this step has pushed its body.</summary>
        static ref Shape Fresh(ref Entry e)
        {
            if (e.body != null && e.body.pushes != e.pushes) { e.pushes = e.body.pushes; e.s = e.c.World(); }
            return ref e.s;
        }

        static void Pair(ref Entry x, ref Entry y, Dictionary<long, (Collider, Collider)> now, List<(string, Collider, Collider)> events)
        {
            Collider a = x.c, b = y.c;
            Rigidbody ra = x.body, rb = y.body;
            if (ra == null && rb == null || ReferenceEquals(ra, rb)) return;
            var key = Key(a, b);
            int la = a.gameObject.layer, lb = b.gameObject.layer;
            if (Ignored.Contains(key) || IgnoredLayers.Contains(Math.Min(la, lb) * 32 + Math.Max(la, lb))) return;
            var trigger = a.isTrigger || b.isTrigger;
            if (!trigger && !Dynamic(ra) && !Dynamic(rb)) return;
            if (!Contact(Fresh(ref x), Fresh(ref y), out var n, out var depth)) return;
            if (!trigger) { Separate(ra, rb, n, depth); return; }
            now[key] = (a, b);
            events.Add((_touching.ContainsKey(key) ? "OnTriggerStay" : "OnTriggerEnter", a, b));
        }

        static bool Dynamic(Rigidbody r) => r != null && r.Dynamic;

        /// <summary>n points from a to b. Frozen position axes take no share of the push.</summary>
        static void Separate(Rigidbody ra, Rigidbody rb, Vector3 n, float depth)
        {
            float wa = Dynamic(ra) ? 1f / ra.mass : 0f, wb = Dynamic(rb) ? 1f / rb.mass : 0f;
            Vector3 na = wa > 0f ? ra.Free(n, 2) : Vector3.zero, nb = wb > 0f ? rb.Free(n, 2) : Vector3.zero;
            var w = wa * na.sqrMagnitude + wb * nb.sqrMagnitude;
            if (w < 1e-9f) return;
            if (wa > 0f) { ra.transform.position -= na * (depth / w * wa); ra.pushes++; }
            if (wb > 0f) { rb.transform.position += nb * (depth / w * wb); rb.pushes++; }
            var vn = Vector3.Dot((wb > 0f ? rb.velocity : Vector3.zero) - (wa > 0f ? ra.velocity : Vector3.zero), n);
            if (vn >= 0f) return;
            if (wa > 0f) ra.velocity -= na * (-vn / w * wa);
            if (wb > 0f) rb.velocity += nb * (-vn / w * wb);
        }

        static void Notify(string message, Collider self, Collider other)
        {
            var go = self.gameObject;
            Engine.SendMessage(go, message, other);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != go) Engine.SendMessage(body.gameObject, message, other);
        }

        /// <summary>Whether two shapes overlap; n is the unit normal from s towards t, depth how far to move them apart.</summary>
        internal static bool Contact(in Shape s, in Shape t, out Vector3 n, out float depth)
        {
            if (s.box && t.box)
            {
                n = Vector3.up; depth = float.MaxValue;
                for (var i = 0; i < 3; i++)
                {
                    var o = Math.Min(Shape.At(s.max, i), Shape.At(t.max, i)) - Math.Max(Shape.At(s.min, i), Shape.At(t.min, i));
                    if (o < depth) { depth = o; n = Shape.Axis(i) * (Shape.At(t.a, i) >= Shape.At(s.a, i) ? 1f : -1f); }
                }
                return depth > 0f;
            }
            if (t.box) { var hit = Contact(t, s, out n, out depth); n = -n; return hit; }
            // Nearest points of the two cores (box solid or capsule segment), by alternating projection.
            var q = (t.a + t.b) * 0.5f;
            var p = s.Core(q);
            for (var i = 0; i < 8; i++)
            {
                var last = q;
                q = t.Core(p); p = s.Core(q);
                if ((q - last).sqrMagnitude < 1e-12f) break;
            }
            var d = q - p;
            var dist = d.magnitude;
            var rs = s.box ? 0f : s.r;
            if (dist > 1e-5f) { n = d / dist; depth = rs + t.r - dist; return depth > 0f; }
            if (!s.box) { n = Vector3.up; depth = rs + t.r; return true; }
            // The capsule's core is inside the box: it leaves by the nearest face.
            var l = Quaternion.Inverse(s.q) * (q - s.a);
            var best = 0;
            for (var i = 1; i < 3; i++)
                if (Shape.At(s.h, i) - Math.Abs(Shape.At(l, i)) < Shape.At(s.h, best) - Math.Abs(Shape.At(l, best))) best = i;
            n = s.q * Shape.Axis(best) * (Shape.At(l, best) >= 0f ? 1f : -1f);
            depth = Shape.At(s.h, best) - Math.Abs(Shape.At(l, best)) + t.r;
            return true;
        }

        /// <summary>Distance along the unit direction d to where the ray enters the shape, or -1 (a ray starting inside hits nothing).</summary>
        static float Ray(in Shape s, Vector3 o, Vector3 d)
        {
            if (s.box)
            {
                var inv = Quaternion.Inverse(s.q);
                Vector3 lo = inv * (o - s.a), ld = inv * d;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (var i = 0; i < 3; i++)
                {
                    float po = Shape.At(lo, i), pd = Shape.At(ld, i), h = Shape.At(s.h, i);
                    if (Math.Abs(pd) < 1e-9f) { if (Math.Abs(po) > h) return -1f; continue; }
                    float t1 = (-h - po) / pd, t2 = (h - po) / pd;
                    near = Math.Max(near, Math.Min(t1, t2)); far = Math.Min(far, Math.Max(t1, t2));
                }
                return near <= far && near >= 0f ? near : -1f;
            }
            if ((o - s.Core(o)).sqrMagnitude <= s.r * s.r) return -1f;
            // The capsule is its side cylinder and two end spheres: the nearest entry of the three.
            float best = Math.Min(Sphere(s.a, s.r, o, d), Sphere(s.b, s.r, o, d));
            Vector3 ba = s.b - s.a, oa = o - s.a;
            float baba = ba.sqrMagnitude, bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float A = baba - bard * bard, B = baba * Vector3.Dot(d, oa) - baoa * bard, C = baba * oa.sqrMagnitude - baoa * baoa - s.r * s.r * baba;
            if (baba > 1e-12f && A > 1e-12f && B * B - A * C >= 0f)
            {
                var t = (-B - (float)Math.Sqrt(B * B - A * C)) / A;
                var y = baoa + t * bard;
                if (t >= 0f && y > 0f && y < baba) best = Math.Min(best, t);
            }
            return best == float.MaxValue ? -1f : best;
        }

        static float Sphere(Vector3 c, float r, Vector3 o, Vector3 d)
        {
            var oc = o - c;
            float b = Vector3.Dot(d, oc), h = b * b - (oc.sqrMagnitude - r * r);
            if (h < 0f) return float.MaxValue;
            var t = -b - (float)Math.Sqrt(h);
            return t >= 0f ? t : float.MaxValue;
        }
    }
}
