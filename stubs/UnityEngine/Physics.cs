// Stand-in for the engine's physics, plain: colliders are world-space boxes; queries test against
// them; moving rigidbodies fall under gravity, stop on colliders and raise trigger and collision
// messages; CharacterController.Move moves and stays on the ground. No solver beyond that.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public abstract class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The shape's local box: centre and size.</summary>
        internal abstract (Vector3 center, Vector3 size) LocalBox { get; }

        public Bounds bounds
        {
            get
            {
                var (c, s) = LocalBox;
                var m = transform.localToWorldMatrix;
                Vector3 lo = new(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int i = 0; i < 8; i++)
                {
                    var p = m.MultiplyPoint3x4(c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                    lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }

        public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
        internal bool Live => IsAlive && m_Enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override (Vector3, Vector3) LocalBox => (center, size);
    }

    public class CharacterController : Collider
    {
        public Vector3 center = new(0, 1, 0);
        public float radius = 0.5f, height = 2f, stepOffset = 0.3f, slopeLimit = 45f, skinWidth = 0.08f;
        public bool isGrounded { get; private set; }
        /// <summary>
        /// The controller's shape is an axis-aligned box, two radii wide and the full height tall,
        /// unlike Unity's capsule; slopeLimit and skinWidth are never read, so slopes are not
        /// tested.
        /// </summary>
        internal override (Vector3, Vector3) LocalBox => (center, new Vector3(radius * 2f, height, radius * 2f));

        /// <summary>Moves axis by axis, stopping at colliders; a small step is climbed.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            // Motion is applied one axis at a time, and the controller is pushed back out of the
            // first solid box it overlaps; Unity instead sweeps the shape and slides it along what
            // it hits.
            for (int axis = 0; axis < 3; axis++)
            {
                var step = Vector3.zero; step[axis] = motion[axis];
                if (step[axis] == 0f) continue;
                transform.position += step;
                var hit = Physics.Blocking(this);
                if (hit == null) continue;
                if (axis != 1 && hit.bounds.max.y - bounds.min.y <= stepOffset)
                {
                    float rise = hit.bounds.max.y - bounds.min.y + 0.001f;
                    transform.position += Vector3.up * rise;
                    if (Physics.Blocking(this) == null) continue;
                    // No room above the step: back down before being pushed out.
                    transform.position -= Vector3.up * rise;
                }
                transform.position = Physics.PushOut(this, hit, axis, step[axis]);
                flags |= axis == 1 ? (step.y < 0 ? CollisionFlags.Below : CollisionFlags.Above) : CollisionFlags.Sides;
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            if (!isGrounded && motion.y <= 0f)
            {
                // Still touching the ground right below counts as grounded.
                var p = transform.position; transform.position = p + Vector3.down * 0.01f;
                isGrounded = Physics.Blocking(this) != null;
                transform.position = p;
            }
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        /// <summary>
        /// angularVelocity is stored, but Step never rotates a body with it.
        /// </summary>
        public Vector3 linearVelocity, angularVelocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void Sleep() { linearVelocity = Vector3.zero; angularVelocity = Vector3.zero; }
        /// <summary>
        /// Sets the position at once, unlike Unity, which moves the body there during the next
        /// physics step; MoveRotation below does the same for rotation.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            // Changes the velocity at once, unlike Unity, which applies the force during the next
            // physics step; Force and Acceleration are scaled here by fixedDeltaTime, as if one
            // step of the force had passed.
            linearVelocity += mode switch
            {
                ForceMode.Force => f * dt / mass,
                ForceMode.Acceleration => f * dt,
                ForceMode.Impulse => f / mass,
                _ => f,
            };
        }
    }

    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        internal ContactPoint contact;
        /// <summary>The one contact of a box meeting a box: where they touch, normal out of the other.</summary>
        public ContactPoint GetContact(int index) => contact;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new(0, -9.81f, 0);

        static readonly HashSet<(Collider, Collider)> _ignored = new();
        static HashSet<(Collider, Collider)> _triggers = new(), _touching = new();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { _ignored.Add((a, b)); _ignored.Add((b, a)); }
            else { _ignored.Remove((a, b)); _ignored.Remove((b, a)); }
        }

        /// <summary>
        /// Empty here because bounds are read from the transforms on every query; in Unity this
        /// call pushes pending transform changes into the physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        static IEnumerable<Collider> All(int mask, QueryTriggerInteraction q) =>
            Object.FindObjectsByType<Collider>(FindObjectsSortMode.None).Where(c => c.Live
                && (mask & (1 << c.gameObject.layer)) != 0
                && (!c.isTrigger || q != QueryTriggerInteraction.Ignore));

        static bool Same(Collider a, Collider b) =>
            a.gameObject == b.gameObject || _ignored.Contains((a, b)) || (a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody);

        static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y && a.min.z < b.max.z && a.max.z > b.min.z;

        /// <summary>The first solid collider the given one overlaps, if any.</summary>
        internal static Collider Blocking(Collider self)
        {
            var b = self.bounds;
            return All(AllLayers, QueryTriggerInteraction.Ignore).FirstOrDefault(c => !Same(self, c) && c is not CharacterController && Overlap(b, c.bounds));
        }

        /// <summary>Where self stands when pushed back along an axis out of the collider it entered.</summary>
        internal static Vector3 PushOut(Collider self, Collider hit, int axis, float moved)
        {
            var p = self.transform.position;
            var b = self.bounds; var h = hit.bounds;
            p[axis] += moved > 0 ? h.min[axis] - b.max[axis] - 0.0001f : h.max[axis] - b.min[axis] + 0.0001f;
            return p;
        }

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 n)
        {
            float tmin = 0f, tmax = float.MaxValue; n = Vector3.zero; t = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < b.min[i] || o[i] > b.max[i]) return false; continue; }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                var ni = Vector3.zero; ni[i] = -Mathf.Sign(d[i]);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; n = ni; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            return true;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in All(layerMask, q))
                if (RayBox(origin, d, c.bounds, out var t, out var n) && t <= maxDistance && !c.bounds.Contains(origin))
                    hits.Add(new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c });
            // Sorted nearest first, unlike Unity, whose RaycastAll does not guarantee any order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(origin, direction, maxDistance, layerMask, q);
            hit = all.FirstOrDefault();
            return all.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, q);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Fill(RaycastAll(origin, direction, maxDistance, layerMask, q), results);

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            // A rotated cast box is replaced by the axis-aligned box around it, so a rotation
            // makes the cast wider than it is in Unity.
            var box = Box(center, halfExtents, orientation);
            var d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in All(layerMask, q))
            {
                var b = c.bounds;
                if (Overlap(box, b)) { hits.Add(new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f, collider = c }); continue; }
                var grown = new Bounds(b.center, b.size + box.size);
                if (RayBox(center, d, grown, out var t, out var n) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = b.ClosestPoint(center + d * t), normal = n, distance = t, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static Bounds Box(Vector3 center, Vector3 half, Quaternion r)
        {
            var e = Vector3.zero;
            foreach (var axis in new[] { Vector3.right * half.x, Vector3.up * half.y, Vector3.forward * half.z })
            { var a = r * axis; e += new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z)); }
            return new Bounds(center, e * 2f);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default,
            int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = Box(center, halfExtents, orientation.w == 0 && orientation.x == 0 && orientation.y == 0 && orientation.z == 0 ? Quaternion.identity : orientation);
            return All(layerMask, q).Where(c => Overlap(box, c.bounds)).ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default,
            int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Fill(OverlapBox(center, halfExtents, orientation, layerMask, q), results);

        /// <summary>
        /// Each collider is tested by its world axis-aligned bounds rather than by its true shape,
        /// so a rotated box reaches farther here than it does in Unity.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            All(layerMask, q).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Fill(OverlapSphere(position, radius, layerMask, q), results);

        static int Fill<T>(T[] found, T[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        /// <summary>One fixed step: gravity and motion of non-kinematic bodies, then contacts and triggers.</summary>
        internal static void Step(float dt)
        {
            var bodies = Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None);
            var colliders = All(AllLayers, QueryTriggerInteraction.Collide).ToArray();
            var touching = new HashSet<(Collider, Collider)>();
            foreach (var rb in bodies)
            {
                if (rb.isKinematic) continue;
                rb.linearVelocity += gravity * dt;
                var own = colliders.Where(c => c.attachedRigidbody == rb && !c.isTrigger).ToArray();
                var before = rb.linearVelocity;
                for (int axis = 0; axis < 3; axis++)
                {
                    var step = Vector3.zero; step[axis] = rb.linearVelocity[axis] * dt;
                    if (step[axis] == 0f) continue;
                    rb.transform.position += step;
                    foreach (var c in own)
                    {
                        var hit = Blocking(c);
                        if (hit == null) continue;
                        rb.transform.position = PushOut(c, hit, axis, step[axis]);
                        var v = rb.linearVelocity; v[axis] = 0f;
                        if (axis == 1) { v.x *= 0.9f; v.z *= 0.9f; }   // some friction on the floor
                        rb.linearVelocity = v;
                        touching.Add((c, hit));
                        if (!_touching.Contains((c, hit)))
                        {
                            var other = hit.attachedRigidbody;
                            var normal = Vector3.zero; normal[axis] = -Mathf.Sign(step[axis]);
                            var point = hit.bounds.ClosestPoint(c.bounds.center);
                            // Only OnCollisionEnter is raised, and only when a moving body runs
                            // into a collider; Unity also sends OnCollisionStay and
                            // OnCollisionExit, which this step never does.
                            Engine.SendAll(c, "OnCollisionEnter", new Collision { collider = hit, rigidbody = other, relativeVelocity = before - (other != null ? other.linearVelocity : Vector3.zero), contact = new ContactPoint { point = point, normal = normal } });
                            Engine.SendAll(hit, "OnCollisionEnter", new Collision { collider = c, rigidbody = rb, relativeVelocity = (other != null ? other.linearVelocity : Vector3.zero) - before, contact = new ContactPoint { point = point, normal = -normal } });
                        }
                        break;
                    }
                }
            }
            _touching = touching;

            // Triggers: a trigger and a collider that moves (on a rigidbody or a character controller).
            var now = new HashSet<(Collider, Collider)>();
            var movers = colliders.Where(c => c.attachedRigidbody != null || c is CharacterController).ToArray();
            foreach (var trig in colliders.Where(c => c.isTrigger))
                foreach (var m in movers)
                    if (m != trig && !Same(trig, m) && Overlap(trig.bounds, m.bounds)) now.Add((trig, m));
            // Only enter and exit messages are sent; Unity's OnTriggerStay is never raised here.
            foreach (var (t, m) in now.Except(_triggers).ToArray())
            { if (t && m) { Engine.SendAll(t, "OnTriggerEnter", m); Engine.SendAll(m, "OnTriggerEnter", t); } }
            foreach (var (t, m) in _triggers.Except(now).ToArray())
            { if (t && m) { Engine.SendAll(t, "OnTriggerExit", m); Engine.SendAll(m, "OnTriggerExit", t); } }
            _triggers = now;
        }
    }
}
