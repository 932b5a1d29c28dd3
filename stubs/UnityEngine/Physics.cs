// A stand-in for Unity's engine: bodies, sphere colliders, contacts and queries, with no gravity
// and no push between bodies.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A body that its velocity moves every physics step.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool freezeRotation;

        public Vector3 position => transform.position;

        public Quaternion rotation => transform.rotation;

        public void MovePosition(Vector3 p)
        {
            transform.position = p;
        }

        public void MoveRotation(Quaternion r)
        {
            transform.rotation = r;
        }
    }

    /// <summary>
    /// A sphere round its object's position.
    /// </summary>
    public class Collider : Component
    {
        public float radius = 0.5f;
        public bool isTrigger;
    }

    /// <summary>
    /// What a collision message tells of the other side.
    /// </summary>
    public class Collision
    {
        public GameObject gameObject;
        public Rigidbody rigidbody;
        public ContactPoint[] contacts;
    }

    /// <summary>
    /// A contact; its normal points from the other side toward the receiver.
    /// </summary>
    public struct ContactPoint
    {
        public Vector3 normal;
    }

    /// <summary>
    /// What a ray met.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider;
    }

    /// <summary>
    /// A set of layers as bits of an int; layer names are project settings that the host gives.
    /// </summary>
    public struct LayerMask
    {
        public static string[] names = new[] { "Default" }.Concat(new string[31]).ToArray();
        private int _value;

        public static implicit operator int(LayerMask mask) => mask._value;

        public static implicit operator LayerMask(int value) => new LayerMask { _value = value };

        public static int GetMask(params string[] layerNames) => layerNames.Sum(n => 1 << System.Array.IndexOf(names, n));

        public static string LayerToName(int layer) => names[layer] ?? "";
    }

    /// <summary>
    /// Moves bodies, sends contact messages and answers queries.
    /// </summary>
    public static class Physics
    {
        internal static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        internal static void Step()
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                body.transform.position += body.velocity * Time.deltaTime;
            }

            var all = Object.FindObjectsOfType<Collider>();
            foreach (var gone in touching.Keys.Where(k => !k.Item1 || !k.Item2).ToList())
            {
                touching.Remove(gone);
            }

            for (var i = 0; i < all.Length; i++)
            {
                for (var j = i + 1; j < all.Length; j++)
                {
                    var (a, b) = (all[i], all[j]);
                    if (!a.GetComponent<Rigidbody>() && !b.GetComponent<Rigidbody>())
                    {
                        continue;
                    }

                    // The nearest the two came during the step, so that fast shells can't pass through.
                    var moved = Moved(a) - Moved(b);
                    var start = a.transform.position - b.transform.position - moved;
                    var along = System.Math.Clamp(-Vector3.Dot(start, moved) / System.MathF.Max(moved.sqrMagnitude, 1e-6f), 0f, 1f);
                    var touch = (start + moved * along).magnitude < a.radius + b.radius;
                    var was = touching.TryGetValue((a, b), out var collided);
                    if (touch && !was)
                    {
                        // A trigger on either side makes trigger messages; else collision ones.
                        collided = !a.isTrigger && !b.isTrigger;
                        touching[(a, b)] = collided;
                        Message(a, b, collided ? "OnCollisionEnter" : "OnTriggerEnter");
                        Message(b, a, collided ? "OnCollisionEnter" : "OnTriggerEnter");
                    }
                    else if (!touch && was)
                    {
                        touching.Remove((a, b));
                        if (collided)
                        {
                            Message(a, b, "OnCollisionExit");
                            Message(b, a, "OnCollisionExit");
                        }
                    }
                }
            }
        }

        private static Vector3 Moved(Collider c)
        {
            var body = c.GetComponent<Rigidbody>();
            return body && !body.isKinematic ? body.velocity * Time.deltaTime : Vector3.zero;
        }

        private static void Message(Collider to, Collider other, string message)
        {
            object arg = message == "OnTriggerEnter" ? other : new Collision
            {
                gameObject = other.gameObject,
                rigidbody = other.GetComponent<Rigidbody>(),
                contacts = new[] { new ContactPoint { normal = (to.transform.position - other.transform.position).normalized } }
            };
            foreach (var b in to.gameObject.components.OfType<Behaviour>().ToList())
            {
                b.Send(message, arg);
            }
        }

        /// <summary>
        /// The nearest collider along the ray, leaving out those that hold the origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = default;
            var best = float.MaxValue;
            var d = direction.normalized;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                var to = c.transform.position - origin;
                var along = Vector3.Dot(to, d);
                var aside = to.sqrMagnitude - along * along;
                var t = along - System.MathF.Sqrt(c.radius * c.radius - aside);
                if (to.magnitude >= c.radius && t >= 0 && t < best)
                {
                    best = t;
                    hit.collider = c;
                }
            }

            return hit.collider;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            var n = 0;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (n < results.Length && (layerMask >> c.gameObject.layer & 1) == 1
                    && Vector3.Distance(c.transform.position, position) < radius + c.radius)
                {
                    results[n++] = c;
                }
            }

            return n;
        }
    }
}
