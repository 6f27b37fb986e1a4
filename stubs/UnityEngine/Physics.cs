// Stand-in for the Unity engine: plain physics. Bodies fall and move by their velocity, stop at colliders that have no
// rigidbody, and send trigger and collision messages; two rigidbodies never collide.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;

        // Pushes the body away from the point (lifted by upwardsModifier below it), harder nearer, not at all beyond the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            // Unlike Unity, which by default applies this as a force scaled by the body's mass
            // over a physics step, this stub adds the result straight to velocity.
            float distance = (transform.position - explosionPosition).magnitude;
            if (distance <= explosionRadius)
                velocity += (transform.position - explosionPosition + Vector3.up * upwardsModifier).normalized * explosionForce * (1 - distance / explosionRadius);
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;

        // The world box that holds the collider, moved by shift.
        internal abstract (Vector3 min, Vector3 max) Bounds(Vector3 shift);

        public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);

        internal abstract Vector3 ClosestPoint(Vector3 position);

        /// <summary>
        /// This compares world-aligned bounding boxes, so a rotated box overlaps by the box that
        /// encloses it, not by its true shape as in Unity.
        /// </summary>
        internal bool Overlaps(Collider other, Vector3 shift)
        {
            var (a, b) = (Bounds(shift), other.Bounds(Vector3.zero));
            return Enumerable.Range(0, 3).All(i => a.min[i] < b.max[i] && b.min[i] < a.max[i]);
        }
    }

    // A box on the object's world transform.
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override (Vector3 min, Vector3 max) Bounds(Vector3 shift)
        {
            var corners = (from x in new[] { -0.5f, 0.5f } from y in new[] { -0.5f, 0.5f } from z in new[] { -0.5f, 0.5f }
                           select transform.TransformPoint(center + Vector3.Scale(size, new Vector3(x, y, z))) + shift).ToList();
            return (new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z)),
                    new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z)));
        }

        internal override Vector3 ClosestPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position) - center;
            return transform.TransformPoint(center + new Vector3(Mathf.Clamp(local.x, -size.x / 2, size.x / 2),
                Mathf.Clamp(local.y, -size.y / 2, size.y / 2), Mathf.Clamp(local.z, -size.z / 2, size.z / 2)));
        }

        /// <summary>
        /// Only the distance is filled in, where Unity's hit also carries point, normal and
        /// collider.
        /// </summary>
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var origin = transform.InverseTransformPoint(ray.origin) - center;
            var direction = transform.InverseTransformPoint(ray.origin + ray.direction) - center - origin;
            float near = 0, far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] / 2;
                if (Mathf.Abs(direction[i]) < 1e-6f)
                {
                    if (Mathf.Abs(origin[i]) > half)
                        return false;
                    continue;
                }
                float t1 = (-half - origin[i]) / direction[i], t2 = (half - origin[i]) / direction[i];
                near = System.Math.Max(near, System.Math.Min(t1, t2));
                far = System.Math.Min(far, System.Math.Max(t1, t2));
            }
            hitInfo.distance = near;
            return near <= far;
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() => Object.FindObjectsOfType<Collider>().ToList();

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();

        // The nearest collider on the ray, triggers included.
        internal static Collider Pick(Ray ray) => Colliders()
            .Select(c => (collider: c, hit: c.Raycast(ray, out var hit, float.MaxValue), hit.distance))
            .Where(c => c.hit).OrderBy(c => c.distance).Select(c => c.collider).FirstOrDefault();

        /// <summary>
        /// Only enter and stay messages are sent: unlike Unity, no OnCollisionStay, OnCollisionExit
        /// or OnTriggerExit is ever sent.
        /// </summary>
        internal static void Step(float dt)
        {
            var colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                if (body.useGravity)
                    body.velocity += Vector3.up * (-9.81f * dt);
                var own = body.GetComponent<Collider>();
                var shift = body.velocity * dt;
                var wall = own == null ? null : colliders.FirstOrDefault(c => !c.isTrigger && c.GetComponent<Rigidbody>() == null && own.Overlaps(c, shift));
                if (wall == null)
                {
                    body.transform.position += shift;
                    continue;
                }
                body.velocity = Vector3.zero;
                if (now.Add((own, wall)) && !touching.Contains((own, wall)))
                {
                    own.gameObject.Message("OnCollisionEnter", new Collision { gameObject = wall.gameObject });
                    wall.gameObject.Message("OnCollisionEnter", new Collision { gameObject = own.gameObject });
                }
            }
            foreach (var own in colliders.Where(c => c.GetComponent<Rigidbody>() != null))
                foreach (var trigger in colliders.Where(c => c.isTrigger && c.gameObject != own.gameObject && own.Overlaps(c, Vector3.zero)))
                {
                    string message = touching.Contains((own, trigger)) ? "OnTriggerStay" : "OnTriggerEnter";
                    now.Add((own, trigger));
                    own.gameObject.Message(message, trigger);
                    trigger.gameObject.Message(message, own);
                }
            touching.Clear();
            touching.UnionWith(now);
        }
    }
}
