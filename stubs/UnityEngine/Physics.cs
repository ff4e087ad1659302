// Stand-in for the Unity engine's physics, kept plain: colliders are axis-aligned boxes; bodies
// fall, move by their velocity and rest on top of solid colliders without a body, where ground
// friction slows those without wheels; wheels push a body along its forward axis; triggers and
// collisions send their messages; queries are Raycast, OverlapSphere and BoxCastAll with layer
// masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private Vector3 moving;
        private bool kinematic;
        public Vector3 angularVelocity;

        /// <summary>A kinematic body keeps no velocity: a write to it has no effect.</summary>
        public Vector3 velocity
        {
            get { return moving; }
            set
            {
                if (!kinematic)
                {
                    moving = value;
                }
            }
        }

        public bool isKinematic
        {
            get { return kinematic; }
            set
            {
                kinematic = value;
                if (value)
                {
                    moving = Vector3.zero;
                }
            }
        }
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        public Vector3 centerOfMass;
        public RigidbodyConstraints constraints;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force / mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.rotation * force, mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            // Torque is divided by mass rather than by the inertia tensor, and Force and
            // Acceleration add no time step. Unity scales those two modes by the fixed time step
            // and uses the inertia tensor for Force and Impulse.
            angularVelocity += mode == ForceMode.VelocityChange || mode == ForceMode.Acceleration ? torque : torque / mass;
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddTorque(new Vector3(x, y, z), mode);
        }
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        /// <summary>The world box around the collider.</summary>
        public Bounds bounds
        {
            get { return WorldBox(LocalCenter, LocalSize); }
        }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }

        internal virtual Vector3 LocalSize { get { return Vector3.one; } }

        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var t = transform;
            var s = Vector3.Scale(t.lossyScale, size) * 0.5f;
            var r = t.rotation;
            var ax = r * new Vector3(s.x, 0, 0);
            var ay = r * new Vector3(0, s.y, 0);
            var az = r * new Vector3(0, 0, s.z);
            var extents = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(t.TransformPoint(center), extents * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalCenter { get { return center; } }

        internal override Vector3 LocalSize { get { return size; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 LocalCenter { get { return center; } }

        /// <summary>
        /// The sphere becomes a box with sides of 2·radius, which WorldBox rotates. A rotated
        /// sphere's bounds therefore grow, up to about 1.7 times per axis at a diagonal turn.
        /// Unity's sphere bounds do not change with rotation.
        /// </summary>
        internal override Vector3 LocalSize { get { return Vector3.one * radius * 2f; } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>The axis of the capsule: 0 x, 1 y, 2 z.</summary>
        public int direction = 1;

        internal override Vector3 LocalCenter { get { return center; } }

        internal override Vector3 LocalSize
        {
            get
            {
                var d = radius * 2f;
                var h = Mathf.Max(height, d);
                return new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d);
            }
        }
    }

    /// <summary>
    /// A wheel: its motor torque pushes its body forward, its brake torque holds it and a front
    /// wheel's steer angle turns it. It takes no part in queries or contacts.
    /// </summary>
    public class WheelCollider : Collider
    {
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public float radius = 0.4f;

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            // Gives only the transform's position and the steer turn. Unity's pose also includes
            // the suspension travel and the wheel's spin about its axle.
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;

        public GameObject gameObject { get { return collider.gameObject; } }

        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }

        /// <summary>The body's transform when the collider has one, as in Unity.</summary>
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        /// <summary>Ground friction that slows a body without wheels sliding on a solid collider.</summary>
        private const float Friction = 0.6f;

        private static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> collisionPairs = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            triggerPairs.Clear();
            collisionPairs.Clear();
        }

        private static List<Collider> ActiveColliders()
        {
            return Engine.ActiveComponents().OfType<Collider>().Where(c => c.enabledFlag && !(c is WheelCollider)).ToList();
        }

        private static bool InMask(Collider c, int mask)
        {
            return (mask & (1 << c.gameObject.layer)) != 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray, out _, maxDistance, layerMask);
        }

        /// <summary>The nearest hit; a collider that holds the ray's origin is skipped.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            var best = maxDistance;
            var found = false;
            foreach (var c in ActiveColliders())
            {
                if (!InMask(c, layerMask))
                {
                    continue;
                }
                // Rays are tested against the world box. Spheres, capsules and rotated boxes are
                // therefore hit in corners where Unity's true shape would be missed.
                var b = c.bounds;
                if (b.Contains(ray.origin))
                {
                    continue;
                }
                if (IntersectRay(b, ray, out var distance, out var normal) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { collider = c, distance = distance, normal = normal, point = ray.GetPoint(distance) };
                }
            }
            return found;
        }

        private static bool IntersectRay(Bounds b, Ray ray, out float distance, out Vector3 normal)
        {
            float tMin = 0f, tMax = float.MaxValue;
            normal = Vector3.zero;
            var o = new[] { ray.origin.x, ray.origin.y, ray.origin.z };
            var d = new[] { ray.direction.x, ray.direction.y, ray.direction.z };
            var min = new[] { b.min.x, b.min.y, b.min.z };
            var max = new[] { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                var t1 = (min[i] - o[i]) / d[i];
                var t2 = (max[i] - o[i]) / d[i];
                var sign = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = Vector3.zero;
                    if (i == 0) normal.x = sign;
                    if (i == 1) normal.y = sign;
                    if (i == 2) normal.z = sign;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    distance = 0f;
                    return false;
                }
            }
            distance = tMin;
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return ActiveColliders()
                .Where(c => InMask(c, layerMask) && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                .ToArray();
        }

        /// <summary>
        /// Sweeps the box along the direction; colliders it holds at the start report distance 0
        /// and point zero, as in Unity.
        /// </summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var dir = direction.normalized;
            // The box is sampled every step units, so distances come in whole steps, and a thin
            // collider between two samples can be missed. Unity sweeps continuously.
            var step = Mathf.Max(0.25f, Mathf.Min(halfExtents.x, Mathf.Min(halfExtents.y, halfExtents.z)));
            var hits = new List<RaycastHit>();
            var seen = new HashSet<Collider>();
            var colliders = ActiveColliders().Where(c => InMask(c, layerMask)).Select(c => (c, c.bounds)).ToList();
            for (float s = 0f; s <= maxDistance; s += step)
            {
                // The box is always axis-aligned and orientation is never used, unlike Unity,
                // which turns the box by it.
                var box = new Bounds(center + dir * s, halfExtents * 2f);
                foreach (var (c, b) in colliders)
                {
                    if (!seen.Contains(c) && b.Intersects(box))
                    {
                        seen.Add(c);
                        hits.Add(s == 0f
                            ? new RaycastHit { collider = c, point = Vector3.zero, normal = -dir }
                            : new RaycastHit { collider = c, distance = s, point = b.ClosestPoint(center + dir * s), normal = -dir });
                    }
                }
                if (float.IsInfinity(maxDistance) && s > 1000f)
                {
                    break;
                }
            }
            return hits.ToArray();
        }

        /// <summary>One physics step, run by the engine after FixedUpdate.</summary>
        internal static void Simulate(float dt)
        {
            var colliders = ActiveColliders();
            // Bodies rest only on colliders that have no body, and they are pushed up onto those
            // colliders' top faces. Body-against-body and sideways contacts are not resolved,
            // unlike Unity.
            var statics = colliders.Where(c => !c.isTrigger && c.attachedRigidbody == null).Select(c => (c, c.bounds)).ToList();
            foreach (var body in Engine.ActiveComponents().OfType<Rigidbody>().ToList())
            {
                if (!body.isKinematic && !body.destroyed)
                {
                    Move(body, dt, statics);
                }
            }
            DetectContacts(colliders);
        }

        private static void Move(Rigidbody body, float dt, List<(Collider c, Bounds b)> statics)
        {
            var t = body.transform;
            var wheels = body.GetComponentsInChildren<WheelCollider>().Where(w => w.enabledFlag).ToArray();
            if (wheels.Length > 0)
            {
                Drive(body, wheels, dt);
            }
            if (body.useGravity)
            {
                body.velocity += gravity * dt;
            }
            if (body.drag > 0f)
            {
                body.velocity *= Mathf.Max(0f, 1f - body.drag * dt);
            }
            var c = body.constraints;
            var v = body.velocity;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            body.velocity = v;
            if (body.angularVelocity.sqrMagnitude > 0f && (c & RigidbodyConstraints.FreezeRotation) == 0)
            {
                var w = body.angularVelocity;
                t.rotation = Quaternion.AngleAxis(w.magnitude * Mathf.Rad2Deg * dt, w) * t.rotation;
            }
            var solids = body.GetComponentsInChildren<Collider>().Where(x => x.enabledFlag && !x.isTrigger && !(x is WheelCollider) && x.attachedRigidbody == body).ToList();
            var bottomBefore = solids.Count > 0 ? solids.Min(x => x.bounds.min.y) : t.position.y;
            t.position += body.velocity * dt;
            var resting = false;
            foreach (var own in solids)
            {
                var ob = own.bounds;
                foreach (var (sc, sb) in statics)
                {
                    if (ob.Intersects(sb) && ob.min.y < sb.max.y && (bottomBefore >= sb.max.y - 0.25f || ob.center.y >= sb.max.y - 0.05f))
                    {
                        t.position += new Vector3(0, sb.max.y - ob.min.y, 0);
                        ob = own.bounds;
                        resting = true;
                        if (body.velocity.y < 0f)
                        {
                            body.velocity = new Vector3(body.velocity.x, 0f, body.velocity.z);
                        }
                    }
                }
            }
            if (resting && wheels.Length == 0)
            {
                // One fixed friction applies to every surface. Unity takes friction from the
                // physic materials of both colliders.
                var flat = Vector3.MoveTowards(new Vector3(body.velocity.x, 0f, body.velocity.z), Vector3.zero, Friction * -gravity.y * dt);
                body.velocity = new Vector3(flat.x, body.velocity.y, flat.z);
            }
        }

        /// <summary>
        /// Wheels grip: the body moves along its flat forward axis, pushed by the motor torque,
        /// held by the brake torque and turned by the front wheels' steer angle.
        /// </summary>
        private static void Drive(Rigidbody body, WheelCollider[] wheels, float dt)
        {
            // No suspension, tyre slip or wheel spin is modelled, unlike Unity's WheelCollider.
            // The hold also includes a fixed term of half the mass. An unpowered, unbraked body
            // therefore still loses 0.5 units/s of speed each second (hold/mass = 0.5).
            var t = body.transform;
            var forward = Vector3.ProjectOnPlane(t.forward, Vector3.up).normalized;
            var speed = Vector3.Dot(body.velocity, forward);
            var push = wheels.Sum(w => w.motorTorque / Mathf.Max(w.radius, 0.01f));
            var hold = wheels.Sum(w => w.brakeTorque / Mathf.Max(w.radius, 0.01f)) + body.mass * 0.5f;
            speed += push / body.mass * dt;
            speed = Mathf.MoveTowards(speed, 0f, hold / body.mass * dt);
            var steering = wheels.Where(w => Mathf.Abs(w.steerAngle) > 0.01f).ToArray();
            if (steering.Length > 0)
            {
                var angle = steering.Average(w => w.steerAngle);
                var yaw = speed / 2.5f * Mathf.Sin(angle * Mathf.Deg2Rad) * Mathf.Rad2Deg * dt;
                t.rotation = Quaternion.AngleAxis(yaw, Vector3.up) * t.rotation;
                forward = Vector3.ProjectOnPlane(t.forward, Vector3.up).normalized;
            }
            body.velocity = forward * speed + new Vector3(0, body.velocity.y, 0);
        }

        private static void DetectContacts(List<Collider> colliders)
        {
            var boxes = colliders.Select(c => (c, b: c.bounds, body: c.attachedRigidbody)).ToList();
            var triggers = new HashSet<(Collider, Collider)>();
            var collisions = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                var a = boxes[i];
                if (a.body == null)
                {
                    continue;
                }
                for (int j = 0; j < boxes.Count; j++)
                {
                    var b = boxes[j];
                    if (i == j || b.body == a.body || (b.body != null && j < i) || !a.b.Intersects(b.b))
                    {
                        continue;
                    }
                    if (a.c.isTrigger || b.c.isTrigger)
                    {
                        triggers.Add((a.c, b.c));
                    }
                    else if (!a.body.isKinematic || (b.body != null && !b.body.isKinematic))
                    {
                        collisions.Add((a.c, b.c));
                    }
                }
            }
            // Only OnTriggerEnter, OnTriggerExit and OnCollisionEnter are sent. Unity also sends
            // OnTriggerStay, OnCollisionStay and OnCollisionExit.
            var oldTriggers = triggerPairs;
            var oldCollisions = collisionPairs;
            triggerPairs = triggers;
            collisionPairs = collisions;
            foreach (var pair in triggers.Where(p => !oldTriggers.Contains(p)).ToList())
            {
                Send(pair.Item1, pair.Item2, "OnTriggerEnter", null);
            }
            var present = new HashSet<Collider>(colliders);
            foreach (var pair in oldTriggers.Where(p => !triggers.Contains(p)).ToList())
            {
                if (present.Contains(pair.Item1) && present.Contains(pair.Item2) && !pair.Item1.destroyed && !pair.Item2.destroyed)
                {
                    Send(pair.Item1, pair.Item2, "OnTriggerExit", null);
                }
            }
            foreach (var pair in collisions.Where(p => !oldCollisions.Contains(p)).ToList())
            {
                Send(pair.Item1, pair.Item2, "OnCollisionEnter", new Collision());
            }
        }

        private static void Send(Collider a, Collider b, string message, Collision collision)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                if (self.destroyed || other.destroyed)
                {
                    continue;
                }
                object argument = other;
                if (collision != null)
                {
                    var otherBody = other.attachedRigidbody;
                    var selfBody = self.attachedRigidbody;
                    argument = new Collision
                    {
                        collider = other,
                        relativeVelocity = (otherBody != null ? otherBody.velocity : Vector3.zero) - (selfBody != null ? selfBody.velocity : Vector3.zero)
                    };
                }
                var receivers = new List<GameObject> { self.gameObject };
                var body = self.attachedRigidbody;
                if (body != null && body.gameObject != self.gameObject)
                {
                    receivers.Add(body.gameObject);
                }
                foreach (var go in receivers)
                {
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    {
                        if (!mb.destroyed && go.activeInHierarchy)
                        {
                            Engine.Invoke(mb, message, argument);
                        }
                    }
                }
            }
        }
    }
}
