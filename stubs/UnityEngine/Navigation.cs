// Stand-in for UnityEngine.AI (NavMeshAgent, NavMesh, NavMeshHit, NavMeshObstacle): the NavMesh is the floor plane y = 0,
// one Walkable area, and agents walk straight to their destination on it.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The point of the floor plane straight below or above the source, when within maxDistance and the mask has area 0.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            var ok = (areaMask & 1) != 0 && Mathf.Abs(sourcePosition.y) <= maxDistance;
            hit = new NavMeshHit { position = ok ? new Vector3(sourcePosition.x, 0f, sourcePosition.z) : Vector3.one * Mathf.Infinity };
            return ok;
        }
    }

    public class NavMeshObstacle : Behaviour { }

    /// <summary>While enabled on an active object it holds its object on the floor plane; after each frame's Update it walks
    /// straight towards the destination at speed, turning towards the motion at angularSpeed when updateRotation is set.</summary>
    public class NavMeshAgent : Behaviour
    {
        [SerializeField] float m_Speed = 3.5f, m_AngularSpeed = 120f, m_Radius = 0.5f;
        [SerializeField] bool m_UpdateRotation = true;
        bool _hasPath;
        Vector3 _destination;

        static NavMeshAgent() => Engine.Updated += MoveAll;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public float angularSpeed { get => m_AngularSpeed; set => m_AngularSpeed = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public bool updateRotation { get => m_UpdateRotation; set => m_UpdateRotation = value; }
        public bool isStopped { get; set; }
        public bool isOnNavMesh => isActiveAndEnabled;
        public float remainingDistance => _hasPath ? Flat(_destination - transform.position).magnitude : 0f;

        /// <summary>False (and nothing changes) when the agent is not on the NavMesh, i.e. disabled or on an inactive object.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            _destination = Flat(target);
            _hasPath = true;
            return true;
        }

        void OnDisable() => _hasPath = false;

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        static void MoveAll()
        {
            foreach (var agent in Object.FindObjectsOfType<NavMeshAgent>()) agent.Move(Time.deltaTime);
        }

        void Move(float dt)
        {
            var t = transform;
            var from = Flat(t.position);
            var to = _hasPath && !isStopped ? Vector3.MoveTowards(from, _destination, m_Speed * dt) : from;
            t.position = to;
            if (m_UpdateRotation && (to - from).sqrMagnitude > 1e-10f)
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(to - from), m_AngularSpeed * dt);
        }
    }
}
