// Stand-in for Unity: plain physics of UnityEngine. Box colliders only; casts against the box grown by the radius;
// rigidbodies fall, move and are pushed out of static colliders along the axis of least overlap; contact and
// trigger messages. No rotation dynamics, no joints' forces.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds { center = transform.position };
        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
        internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = default;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 HalfSize
        {
            get
            {
                var s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        public override Bounds bounds
        {
            get
            {
                var rotation = transform.rotation;
                Vector3 half = HalfSize, x = rotation * Vector3.right, y = rotation * Vector3.up, z = rotation * Vector3.forward;
                var extents = new Vector3(
                    Mathf.Abs(x.x) * half.x + Mathf.Abs(y.x) * half.y + Mathf.Abs(z.x) * half.z,
                    Mathf.Abs(x.y) * half.x + Mathf.Abs(y.y) * half.y + Mathf.Abs(z.y) * half.z,
                    Mathf.Abs(x.z) * half.x + Mathf.Abs(y.z) * half.y + Mathf.Abs(z.z) * half.z);
                return new Bounds { center = transform.TransformPoint(center), extents = extents };
            }
        }

        // Slab test in the box's own rotation; distance 0 when the origin starts inside the grown box.
        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = -direction;
            var rotation = transform.rotation;
            var inverse = Quaternion.Inverse(rotation);
            var half = HalfSize + Vector3.one * radius;
            Vector3 o = inverse * (origin - transform.TransformPoint(center)), d = inverse * direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            var face = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (Mathf.Abs(o[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                if (Mathf.Min(t1, t2) > near)
                {
                    near = Mathf.Min(t1, t2);
                    face = Vector3.zero;
                    face[i] = d[i] > 0 ? -1 : 1;
                }
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (near > far || far < 0) return false;
            if (near < 0) return true;
            distance = near;
            normal = rotation * face;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        Vector3 velocity;
        RigidbodyConstraints frozen;
        [NonSerialized] internal bool asleep;
        public float mass = 1;
        public float linearDamping;
        public bool useGravity = true;
        public bool isKinematic;

        public Vector3 linearVelocity
        {
            get => velocity;
            set
            {
                velocity = value;
                asleep = false;
            }
        }
        public RigidbodyConstraints constraints
        {
            get => frozen;
            set
            {
                frozen = value;
                asleep = false;
            }
        }
        /// <summary>
        /// Changes the velocity at once, scaling Force and Acceleration by Time.deltaTime, and does
        /// so on kinematic bodies too; Unity accumulates forces for the next simulation step over
        /// its fixed time step and ignores them on kinematic bodies.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) force /= mass;
            linearVelocity += mode == ForceMode.Force || mode == ForceMode.Acceleration ? force * Time.deltaTime : force;
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);
        public void Sleep()
        {
            asleep = true;
            velocity = Vector3.zero;
        }

        internal void Move(float deltaTime)
        {
            if (useGravity) velocity += Physics.gravity * deltaTime;
            velocity *= Mathf.Max(0, 1 - linearDamping * deltaTime);
            for (int axis = 0; axis < 3; axis++)
                if (((int)frozen & (2 << axis)) != 0) velocity[axis] = 0;
            transform.position += velocity * deltaTime;
            foreach (var own in Physics.Colliders(this))
                foreach (var other in Physics.Colliders(null))
                {
                    var body = other.attachedRigidbody;
                    if (own.isTrigger || other.isTrigger || body == this || !(body == null || body.isKinematic)) continue;
                    if (!Physics.Overlap(own.bounds, other.bounds, 0, out int axis, out float depth, out float sign)) continue;
                    var push = Vector3.zero;
                    push[axis] = depth * sign;
                    transform.position += push;
                    if (velocity[axis] * sign < 0) velocity[axis] = 0;
                }
        }
    }

    public class Joint : Component { }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static List<(Collider a, Collider b, bool trigger)> pairs = new List<(Collider, Collider, bool)>();
        const float Skin = 0.01f;

        // The live colliders of a body, or all of them for null.
        internal static IEnumerable<Collider> Colliders(Rigidbody body)
        {
            foreach (var c in Host.components.ToArray())
                if (c is Collider col && col.Live && (body is null || col.attachedRigidbody == body)) yield return col;
        }

        // Overlap of two boxes (grown by skin); axis of least overlap, and the sign that pushes a out of b.
        internal static bool Overlap(Bounds a, Bounds b, float skin, out int axis, out float depth, out float sign)
        {
            axis = 0;
            depth = float.MaxValue;
            sign = 1;
            for (int i = 0; i < 3; i++)
            {
                float overlap = Mathf.Min(a.max[i], b.max[i]) - Mathf.Max(a.min[i], b.min[i]);
                if (overlap <= -skin || skin == 0 && overlap <= 0) return false;
                if (overlap < depth)
                {
                    depth = overlap;
                    axis = i;
                    sign = a.center[i] >= b.center[i] ? 1 : -1;
                }
            }
            return true;
        }

        /// <summary>
        /// The default mask of -1 includes every layer in this stub, while Unity's default,
        /// DefaultRaycastLayers, leaves out the Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(origin, 0, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool found = false;
            foreach (var hit in Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction))
                if (hit.distance > 0 && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            return found;
        }

        /// <summary>
        /// Colliders that contain the start point come back with distance 0 and a point of origin
        /// plus direction times radius; Unity also gives them distance 0 but returns the zero
        /// vector as their point.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            direction = direction.normalized;
            foreach (var c in Colliders(null))
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && triggers == QueryTriggerInteraction.Ignore) continue;
                if (c.Cast(origin, direction, radius, out float distance, out Vector3 normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = distance, normal = normal, point = origin + direction * distance - normal * radius });
            }
            return hits;
        }

        // One physics step: bodies move, then contacts and triggers are compared with the last step's.
        internal static void Step(float deltaTime)
        {
            var bodies = new List<Rigidbody>();
            foreach (var c in Host.components.ToArray())
                if (c is Rigidbody rb && !rb.destroyed && rb.gameObject.activeInHierarchy) bodies.Add(rb);
            foreach (var rb in bodies)
                if (!rb.isKinematic && !rb.asleep) rb.Move(deltaTime);
            var now = new List<(Collider a, Collider b, bool trigger)>();
            foreach (var rb in bodies)
                foreach (var a in Colliders(rb))
                    foreach (var b in Colliders(null))
                    {
                        bool trigger = a.isTrigger || b.isTrigger;
                        if (b.attachedRigidbody == rb || !trigger && rb.isKinematic || now.Contains((b, a, trigger))) continue;
                        if (Overlap(a.bounds, b.bounds, trigger ? 0 : Skin, out _, out _, out _)) now.Add((a, b, trigger));
                    }
            foreach (var pair in now) Notify(pair, pairs.Contains(pair) ? "Stay" : "Enter");
            foreach (var pair in pairs)
                if (!now.Contains(pair)) Notify(pair, "Exit");
            pairs = now;
        }

        static void Notify((Collider a, Collider b, bool trigger) pair, string phase)
        {
            if (pair.trigger)
            {
                // Triggers get no OnTriggerStay in this stub, unlike Unity, which sends it every
                // physics step while the overlap lasts.
                if (phase == "Stay") return;
                Send(pair.a, "OnTrigger" + phase, pair.b);
                Send(pair.b, "OnTrigger" + phase, pair.a);
                return;
            }
            Overlap(pair.a.bounds, pair.b.bounds, Skin, out int axis, out _, out float sign);
            var normal = Vector3.zero;
            normal[axis] = sign;
            Send(pair.a, "OnCollision" + phase, new Collision { collider = pair.b, contacts = new[] { new ContactPoint { normal = normal } } });
            Send(pair.b, "OnCollision" + phase, new Collision { collider = pair.a, contacts = new[] { new ContactPoint { normal = -normal } } });
        }

        static void Send(Collider receiver, string message, object arg)
        {
            if (!receiver.destroyed && receiver.gameObject.activeInHierarchy) receiver.gameObject.SendMessage(message, arg);
        }
    }
}
