// Stand-in for UnityEngine.Rigidbody and its enums: velocity, forces, drag, gravity and constraints, stepped by Physics each fixed step.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        const float MaxAngularVelocity = 7f; // rad/s, Unity's default cap
        [SerializeField] float m_Mass = 1f, m_Drag, m_AngularDrag = 0.05f;
        [SerializeField] bool m_UseGravity = true, m_IsKinematic;
        [SerializeField] RigidbodyConstraints m_Constraints;
        [SerializeField] RigidbodyInterpolation m_Interpolate;
        Vector3 _angularVelocity, _acc, _dv, _angAcc, _angDv; // forces wait for the next step, as in Unity

        public Rigidbody() => Physics.Register(this);

        public Vector3 velocity { get; set; }
        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-7f); }
        public float drag { get => m_Drag; set => m_Drag = value; }
        public float angularDrag { get => m_AngularDrag; set => m_AngularDrag = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic
        {
            get => m_IsKinematic;
            set { if (value) { velocity = _angularVelocity = Vector3.zero; } m_IsKinematic = value; }
        }
        public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
        public RigidbodyInterpolation interpolation { get => m_Interpolate; set => m_Interpolate = value; }
        public Quaternion rotation => transform.rotation;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode) => Add(ref _acc, ref _dv, force, mode);
        /// <summary>Plain: the inertia is taken as the mass in every direction.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode) => Add(ref _angAcc, ref _angDv, torque, mode);

        void Add(ref Vector3 acc, ref Vector3 dv, Vector3 f, ForceMode mode)
        {
            if (m_IsKinematic) return;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) f /= m_Mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) acc += f; else dv += f;
        }

        /// <summary>Pushes away from a point lowered by upwardsModifier, falling off linearly to nothing at the radius (0 = no falloff).</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            var pos = transform.position;
            var dist = Vector3.Distance(pos, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            var dir = (pos - (explosionPosition + Vector3.down * upwardsModifier)).normalized;
            AddForce(dir * (explosionForce * (explosionRadius > 0f ? 1f - dist / explosionRadius : 1f)), mode);
        }

        /// <summary>Zeroes the frozen axes of a vector: bit 2 for position, 16 for rotation.</summary>
        internal Vector3 Free(Vector3 v, int bit)
        {
            var c = (int)m_Constraints;
            return new Vector3((c & bit) != 0 ? 0f : v.x, (c & bit << 1) != 0 ? 0f : v.y, (c & bit << 2) != 0 ? 0f : v.z);
        }

        internal bool Dynamic => !m_IsKinematic;
        internal int pushes; // counts Physics' contact pushes, so shapes taken before a push are known stale

        internal void Step(float dt, Vector3 gravity)
        {
            var acc = _acc; var dv = _dv; var angAcc = _angAcc; var angDv = _angDv;
            _acc = _dv = _angAcc = _angDv = Vector3.zero;
            if (m_IsKinematic) return;
            if (m_UseGravity) acc += gravity;
            velocity = Free((velocity + dv + acc * dt) * Mathf.Clamp01(1f - m_Drag * dt), 2);
            var w = Free((_angularVelocity + angDv + angAcc * dt) * Mathf.Clamp01(1f - m_AngularDrag * dt), 16);
            _angularVelocity = w.magnitude > MaxAngularVelocity ? w.normalized * MaxAngularVelocity : w;
            var t = transform;
            t.position += velocity * dt;
            if (_angularVelocity.sqrMagnitude > 1e-12f)
                t.rotation = Quaternion.AngleAxis(_angularVelocity.magnitude * dt * Mathf.Rad2Deg, _angularVelocity) * t.rotation;
        }
    }
}
