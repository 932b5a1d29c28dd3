// A stand-in for Unity's engine: the NavMesh, as a list of baked obstacles that agents step round.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    /// <summary>
    /// The walkable field; baking records the obstacles that are on.
    /// </summary>
    public class NavMeshSurface : MonoBehaviour
    {
        internal static List<(Vector3 position, float radius)> baked = new List<(Vector3, float)>();

        public void BuildNavMesh()
        {
            baked = FindObjectsOfType<NavMeshObstacle>().Where(o => o.enabled)
                .Select(o => (o.transform.position, o.GetComponent<Collider>().radius)).ToList();
        }
    }

    /// <summary>
    /// Carves its collider out of the NavMesh when on at baking.
    /// </summary>
    public class NavMeshObstacle : Behaviour
    {
    }

    /// <summary>
    /// Plans a way to destination at 3.5 units a second; nextPosition is where it has got to.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public bool updatePosition = true;
        public Vector3 destination;
        public Vector3 nextPosition;

        private void Awake()
        {
            nextPosition = destination = transform.position;
        }

        private void Update()
        {
            var to = destination - nextPosition;
            var step = to.magnitude < 3.5f * Time.deltaTime ? to : to.normalized * (3.5f * Time.deltaTime);
            if (NavMeshSurface.baked.Any(o => Vector3.Distance(nextPosition + step, o.position) < o.radius))
            {
                // Steps at right angles round an obstacle.
                step = new Vector3(step.z, 0, -step.x);
            }

            nextPosition += step;
        }
    }
}
