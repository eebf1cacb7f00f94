// Stand-in for UnityEngine's Collider, SphereCollider, BoxCollider and CapsuleCollider: simple shapes placed by their transform.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        static int _ids;
        internal readonly int id = ++_ids;
        [SerializeField] bool m_Enabled = true, m_IsTrigger;

        protected Collider() => Physics.Register(this);

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The collider's shape in world space, from the transform's position, rotation and lossyScale.</summary>
        internal abstract Shape World();
        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override Shape World()
        {
            var c = transform.TransformPoint(m_Center);
            return Shape.Capsule(c, c, m_Radius * MaxAbs(transform.lossyScale));
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override Shape World()
        {
            var s = Vector3.Scale(m_Size, transform.lossyScale) * 0.5f;
            return Shape.Box(transform.TransformPoint(m_Center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)), transform.rotation);
        }
    }

    /// <summary>Upright along the transform's local Y axis (Unity's default direction).</summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f, m_Height = 2f;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }

        /// <summary>
        /// Unity's CapsuleCollider can also lie along X or Z through its direction property; this
        /// stub has no such property, so the shape is always built along the local Y axis.
        /// </summary>
        internal override Shape World()
        {
            var t = transform;
            var s = t.lossyScale;
            var r = m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            var half = Math.Max(m_Height * Math.Abs(s.y) * 0.5f - r, 0f);
            var c = t.TransformPoint(m_Center);
            var up = t.rotation * Vector3.up * half;
            return Shape.Capsule(c - up, c + up, r);
        }
    }
}
