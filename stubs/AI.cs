// Stand-in for the Unity engine (not the engine): navigation. No navmesh is baked: every point is on
// it, and an agent walks straight toward its destination.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Succeeds for any point, returning it unchanged and ignoring maxDistance and areaMask;
        /// Unity fails when no navmesh lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        Vector3 target;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }
        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        public bool isOnNavMesh => true;
        public Vector3 velocity { get; set; }

        public Vector3 destination
        {
            get => target;
            set => SetDestination(value);
        }

        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0f;

        public bool SetDestination(Vector3 newTarget)
        {
            target = newTarget;
            hasPath = true;
            return true;
        }

        public void ResetPath() => hasPath = false;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            return true;
        }

        public void Move(Vector3 offset) => transform.position += offset;

        // The host's frame step: straight toward the destination at speed, stopping within stoppingDistance.
        internal void Tick(float deltaTime)
        {
            if (deltaTime <= 0f)
            {
                return;
            }
            Vector3 toTarget = target - transform.position;
            if (!hasPath || isStopped || toTarget.magnitude <= stoppingDistance)
            {
                velocity = Vector3.zero;
                return;
            }
            // Full speed from the first frame and an instant turn toward the motion: acceleration
            // and angularSpeed go unused, while Unity's agent speeds up and turns gradually.
            Vector3 motion = Vector3.MoveTowards(Vector3.zero, toTarget, speed * deltaTime);
            velocity = motion / deltaTime;
            if (updatePosition)
            {
                transform.position += motion;
            }
            Vector3 flat = new Vector3(motion.x, 0f, motion.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
