// Stand-in for the Unity engine (not the engine): colliders, bodies and ray casts. Nothing is
// simulated; bodies keep what scripts set, and the host sends the physics messages.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public class PhysicsMaterial : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial material { get; set; }

        /// <summary>
        /// The base collider's bounds here are a zero-size box at the object's position, so rays
        /// and overlaps can touch only that point; Unity gives the world box of the collider's real
        /// shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// Gives the nearest point on the bounds box here, where Unity uses the collider's own
        /// shape.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 point) => bounds.ClosestPoint(point);
    }

    // Its bounds are the axis-aligned box at the position plus center; rotation and scale are ignored.
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    // The ground is the plane y = 0: a downward move stops there and the controller is grounded.
    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public bool isGrounded { get; private set; }

        public override Bounds bounds => new Bounds(transform.position + center, new Vector3(radius * 2f, height, radius * 2f));

        /// <summary>
        /// Returns nothing here; Unity's Move returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!enabled)
            {
                return;
            }
            Vector3 next = transform.position + motion;
            isGrounded = next.y <= 0f && motion.y <= 0f;
            if (isGrounded)
            {
                next.y = 0f;
            }
            transform.position = next;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += Change(force, mode);

        /// <summary>
        /// A torque Impulse is divided by mass here, where Unity applies it through the inertia
        /// tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += Change(torque, mode);

        // Only instant changes apply; continuous forces would need a simulation.
        Vector3 Change(Vector3 amount, ForceMode mode)
        {
            if (isKinematic)
            {
                return Vector3.zero;
            }
            if (mode == ForceMode.Impulse)
            {
                return amount / mass;
            }
            return mode == ForceMode.VelocityChange ? amount : Vector3.zero;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>
        /// This is always the collider's transform here; Unity gives the attached rigidbody's
        /// transform when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity = default)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public GameObject gameObject => collider.gameObject;
    }

    public class ControllerColliderHit
    {
        public ControllerColliderHit(Collider collider, Vector3 moveDirection)
        {
            this.collider = collider;
            this.moveDirection = moveDirection;
        }

        public Collider collider { get; }
        public Vector3 moveDirection { get; }
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics
    {
        /// <summary>
        /// Every layer is searched by default here, including layer 2, which Unity's default mask
        /// leaves out.
        /// </summary>
        const int DefaultRaycastLayers = -1;

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (GameObject go in Host.LiveObjects())
            {
                if (((1 << go.layer) & layerMask) == 0)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && !col.destroyed)
                    {
                        yield return col;
                    }
                }
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        // The nearest collider whose bounds the ray enters; one that holds the origin is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider col in Colliders(layerMask))
            {
                Bounds b = col.bounds;
                float enter = float.NegativeInfinity;
                float exit = float.PositiveInfinity;
                int enterAxis = -1;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = origin[axis];
                    float d = dir[axis];
                    float lo = b.min[axis];
                    float hi = b.max[axis];
                    if (System.Math.Abs(d) < 1e-8f)
                    {
                        miss = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / d;
                    float t2 = (hi - o) / d;
                    if (t1 > t2)
                    {
                        (t1, t2) = (t2, t1);
                    }
                    if (t1 > enter)
                    {
                        enter = t1;
                        enterAxis = axis;
                    }
                    exit = System.Math.Min(exit, t2);
                }
                if (miss || enterAxis < 0 || enter < 0f || enter > exit || enter > best)
                {
                    continue;
                }
                Vector3 normal = Vector3.zero;
                float sign = dir[enterAxis] > 0f ? -1f : 1f;
                normal = enterAxis == 0 ? new Vector3(sign, 0f, 0f) : enterAxis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
                best = enter;
                found = true;
                hitInfo = new RaycastHit { collider = col, point = origin + dir * enter, normal = normal, distance = enter };
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider col in Colliders(layerMask))
            {
                if (Vector3.Distance(col.ClosestPoint(position), position) <= radius)
                {
                    result.Add(col);
                }
            }
            return result.ToArray();
        }
    }
}
