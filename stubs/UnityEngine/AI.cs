// Stand-in for the Unity engine's navigation: the ground is flat, at height 0, and all walkable,
// so a sampled point is the point itself on the ground, a path runs straight from start to end,
// and an agent walks straight to its destination at its speed and halts at its stopping distance.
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
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // Always succeeds, ignoring maxDistance and areaMask, whereas Unity returns false when
            // no NavMesh lies within maxDistance.
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z), distance = Mathf.Abs(sourcePosition.y), hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            // The path is a straight two-corner line, always complete, and areaMask is ignored;
            // Unity searches the NavMesh and can give a partial or invalid path.
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updateRotation = true;
        public bool isStopped;

        [System.NonSerialized] private bool hasDestination;
        [System.NonSerialized] private Vector3 target;
        [System.NonSerialized] private Vector3 currentVelocity;

        public Vector3 destination
        {
            get { return hasDestination ? target : transform.position; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 value)
        {
            target = value;
            hasDestination = true;
            return true;
        }

        public void Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasDestination = false;
        }

        public void Stop()
        {
            isStopped = true;
        }

        public void Resume()
        {
            isStopped = false;
        }

        public bool hasPath { get { return hasDestination && enabled; } }

        public bool pathPending { get { return false; } }

        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

        public float remainingDistance
        {
            get { return hasDestination ? Flat(target - transform.position).magnitude : 0f; }
        }

        public Vector3 velocity { get { return currentVelocity; } }

        public Vector3 desiredVelocity
        {
            get { return hasPath && !isStopped && remainingDistance > stoppingDistance ? Flat(target - transform.position).normalized * speed : Vector3.zero; }
        }

        private static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }

        internal override void OnEngineDisable()
        {
            currentVelocity = Vector3.zero;
        }

        internal override void EngineUpdate()
        {
            currentVelocity = Vector3.zero;
            if (!hasDestination || isStopped)
            {
                return;
            }
            var remaining = remainingDistance;
            if (remaining <= stoppingDistance || remaining < 1e-3f)
            {
                return;
            }
            var direction = Flat(target - transform.position).normalized;
            // The agent moves at full speed at once and, below, turns instantly; Unity's agent is
            // bound by its acceleration and angular speed.
            var step = Mathf.Min(speed * Time.deltaTime, remaining - stoppingDistance);
            transform.position += direction * step;
            if (Time.deltaTime > 0f)
            {
                currentVelocity = direction * (step / Time.deltaTime);
            }
            if (updateRotation)
            {
                transform.rotation = Quaternion.LookRotation(direction);
            }
        }
    }
}
