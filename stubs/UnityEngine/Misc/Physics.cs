// Stand-in for Unity's physics module (engine): colliders, rigidbodies, queries against colliders' world bounds, the plainest motion of bodies (velocity and gravity, stopping short of solid colliders) and trigger messages by overlapping bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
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

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezePosition = 14,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        // Every collider made, for the physics step's trigger messages.
        internal static readonly List<Collider> s_All = new List<Collider>();

        public Collider() => s_All.Add(this);

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        public Bounds bounds => IsLive ? BoundsAt(transform.position, transform.rotation) : new Bounds();

        internal bool IsLive => m_Enabled && this && gameObject.activeInHierarchy;

        // Centre and size of the shape in the collider's own space.
        internal virtual Bounds LocalShape => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>
        /// Returns the world-axis box around the rotated, scaled shape, which every test in this
        /// file uses in place of Unity's shapes. For example, a 1×1×1 box turned 45° about y gives
        /// a size of about 1.41 × 1 × 1.41.
        /// </summary>
        internal Bounds BoundsAt(Vector3 position, Quaternion rotation)
        {
            Bounds local = LocalShape;
            Vector3 scale = transform.lossyScale;
            Vector3 c = position + rotation * Vector3.Scale(local.center, scale);
            Vector3 e = Vector3.Scale(local.extents, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
            Vector3 ax = rotation * new Vector3(e.x, 0f, 0f), ay = rotation * new Vector3(0f, e.y, 0f), az = rotation * new Vector3(0f, 0f, e.z);
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(c, ext * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Bounds LocalShape => new Bounds(m_Center, m_Size);
    }

    public class WheelCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        /// <summary>
        /// The wheel counts as a cube with sides twice the radius around its centre: radius 0.5
        /// gives a 1×1×1 box.
        /// </summary>
        internal override Bounds LocalShape => new Bounds(m_Center, Vector3.one * (m_Radius * 2f));
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_LinearDamping;
        [SerializeField] private float m_AngularDamping = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyInterpolation m_Interpolate;
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;
        [SerializeField] private RigidbodyConstraints m_Constraints;

        // Every rigidbody made, for the physics step's motion.
        internal static readonly List<Rigidbody> s_All = new List<Rigidbody>();

        public Rigidbody() => s_All.Add(this);

        public float mass { get => m_Mass; set => m_Mass = value; }
        public float linearDamping { get => m_LinearDamping; set => m_LinearDamping = value; }
        public float angularDamping { get => m_AngularDamping; set => m_AngularDamping = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public RigidbodyInterpolation interpolation { get => m_Interpolate; set => m_Interpolate = value; }
        public CollisionDetectionMode collisionDetectionMode { get => m_CollisionDetection; set => m_CollisionDetection = value; }
        public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Moves the transform at once; Unity moves the body at the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            float m = m_Mass > 0f ? m_Mass : 1f;
            // The velocity changes at once, so linearVelocity read right after shows the force;
            // Unity applies forces at the next physics step. A mass of zero or less counts as 1.
            linearVelocity += mode switch
            {
                ForceMode.Force => force / m * Time.fixedDeltaTime,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / m,
                _ => force
            };
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        private const bool QueriesHitTriggers = true;

        // No pair of layers is set to ignore each other here.
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => false;

        private static HashSet<(Collider trigger, Collider other, int layers)> s_Touching = new();

        // The physics step's trigger messages: a live trigger and a live solid collider of another body whose bounds
        // overlap get OnTriggerEnter, then OnTriggerStay each step, and OnTriggerExit once they part; both objects get them.
        // A pair whose objects change layer starts again (exit, then enter), as a layer change refilters the pair in Unity.
        internal static void SendTriggerMessages()
        {
            Collider.s_All.RemoveAll(c => c.m_Destroyed);
            Collider[] live = Collider.s_All.Where(c => c.gameObject && c.IsLive && !c.transform.root.gameObject.m_IsAsset && c.LocalShape.size != Vector3.zero).ToArray();
            Collider[] receiving = live.Where(c => !c.isTrigger && Receives(c)).ToArray();
            var touching = new HashSet<(Collider, Collider, int)>();
            foreach (Collider trigger in live.Where(c => c.isTrigger))
            {
                Bounds bounds = trigger.bounds;
                // Only pairs where one side has a receiver of the messages matter.
                foreach (Collider other in Receives(trigger) ? live : receiving)
                {
                    // No rigidbody is needed on either side, unlike Unity, where trigger messages
                    // need one. Colliders under one body never trigger each other.
                    if (!other.isTrigger && other.gameObject != trigger.gameObject && bounds.Intersects(other.bounds) &&
                        (other.GetComponentInParent<Rigidbody>() is not { } body || body != trigger.GetComponentInParent<Rigidbody>()))
                        touching.Add((trigger, other, trigger.gameObject.layer * 32 + other.gameObject.layer));
                }
            }
            foreach ((Collider trigger, Collider other, int) pair in s_Touching)
            {
                if (!touching.Contains(pair) && pair.trigger.IsLive && pair.other.IsLive)
                    Send((pair.trigger, pair.other), "OnTriggerExit");
            }
            foreach ((Collider trigger, Collider other, int) pair in touching)
                Send((pair.trigger, pair.other), s_Touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            s_Touching = touching;
        }

        private static HashSet<(Collider own, Collider other)> s_Contacts = new();
        // The bodies that lay still on what they touched at the last step: where they lay, the pairs touching and where each holder was.
        private static Dictionary<Rigidbody, (Vector3 at, (Collider own, Collider other)[] pairs, Vector3[] holders)> s_Resting = new();
        private const float Skin = 1E-03f;

        // The physics step's motion: a live, non-kinematic body moves by its velocity (gravity added when it uses it, its
        // linear damping applied, frozen axes held), along the vertical first, then the horizontal axes. Where the move
        // along an axis would take one of its solid colliders into another object's solid collider it stops short there
        // (moving on along the other axes, so a body on the ground is carried along it) and its velocity goes to zero; a
        // pair that starts touching sends both objects OnCollisionEnter with the hit's velocity. Colliders that already
        // overlap do not block (a part pulled out of its slot). No rotation, friction or bounce. A body that lay still stays
        // so while nothing pushes or moves it or what holds it.
        internal static void MoveBodies()
        {
            Rigidbody.s_All.RemoveAll(b => b.m_Destroyed);
            var contacts = new HashSet<(Collider, Collider)>();
            var resting = new Dictionary<Rigidbody, (Vector3, (Collider, Collider)[], Vector3[])>();
            var bodies = new List<Rigidbody>();
            foreach (Rigidbody body in Rigidbody.s_All)
            {
                if (body.isKinematic || !body.gameObject.activeInHierarchy || body.transform.root.gameObject.m_IsAsset) continue;
                // A resting body skips gravity, so its velocity stays zero. It wakes once it is
                // pushed or moved, or once a pair it rested on has a side destroyed, disabled,
                // made a trigger or moved.
                if (s_Resting.TryGetValue(body, out var rest) && body.linearVelocity == Vector3.zero && body.transform.position == rest.at &&
                    rest.pairs.Select((p, n) => p.own && p.own.IsLive && !p.own.isTrigger && p.other && p.other.IsLive && !p.other.isTrigger &&
                        p.other.transform.position == rest.holders[n]).All(holds => holds))
                {
                    resting[body] = rest;
                    contacts.UnionWith(rest.pairs);
                }
                else
                    bodies.Add(body);
            }
            s_Resting = resting;
            if (bodies.Count == 0)
            {
                s_Contacts = contacts;
                return;
            }
            Collider[] solids = Collider.s_All.Where(c => !c.m_Destroyed && !c.isTrigger && c.gameObject && c.IsLive &&
                !c.transform.root.gameObject.m_IsAsset && c.LocalShape.size != Vector3.zero).ToArray();
            Bounds[] bounds = solids.Select(c => c.bounds).ToArray();
            Rigidbody[] attached = solids.Select(c => c.GetComponentInParent<Rigidbody>()).ToArray();
            var owned = new Dictionary<Rigidbody, List<int>>();
            for (int i = 0; i < solids.Length; i++)
            {
                if (attached[i] is { } owner)
                    (owned.TryGetValue(owner, out List<int> list) ? list : owned[owner] = new List<int>()).Add(i);
            }
            var hits = new List<(Collider own, Collider other, Vector3 velocity)>();
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody body in bodies)
            {
                Vector3 v = body.linearVelocity;
                if (body.useGravity) v += gravity * dt;
                // Damping 2 at a step of 0.02 scales the velocity by 1 / 1.04, about 0.96.
                v *= 1f / (1f + body.linearDamping * dt);
                if ((body.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((body.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((body.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                body.linearVelocity = v;
                if (v == Vector3.zero) continue;
                Transform root = body.transform;
                List<int> own = owned.TryGetValue(body, out List<int> mine) ? mine : new List<int>();
                // What the move may reach: the others near the body's colliders, save those that move with it.
                var others = new List<int>();
                if (own.Count > 0)
                {
                    Bounds reach = bounds[own[0]];
                    foreach (int i in own) reach.Encapsulate(bounds[i]);
                    reach.extents += new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)) * dt;
                    for (int j = 0; j < solids.Length; j++)
                        if ((object)attached[j] != body && reach.Intersects(bounds[j]) && !Under(solids[j].transform, root)) others.Add(j);
                }
                Vector3 moved = Vector3.zero;
                var touching = new List<(Collider, Collider)>();
                foreach (int k in new[] { 1, 0, 2 })
                {
                    float d = v[k] * dt, stop = 1f;
                    if (d == 0f) continue;
                    var touched = new List<(int own, int other, float at)>();
                    foreach (int i in own)
                    {
                        Bounds a = new Bounds(bounds[i].center + moved, bounds[i].size);
                        foreach (int j in others)
                        {
                            if (Entry(a, bounds[j], k, d) is not { } at) continue;
                            touched.Add((i, j, at));
                            stop = Math.Min(stop, at);
                        }
                    }
                    moved[k] = d * stop;
                    foreach ((int i, int j, float _) in touched.Where(t => t.at <= stop + 1E-04f))
                    {
                        touching.Add((solids[i], solids[j]));
                        if (contacts.Add((solids[i], solids[j])) && !s_Contacts.Contains((solids[i], solids[j])))
                            hits.Add((solids[i], solids[j], v));
                    }
                }
                if (touching.Count > 0) body.linearVelocity = Vector3.zero;
                if (moved == Vector3.zero)
                {
                    if (touching.Count > 0)
                        resting[body] = (root.position, touching.ToArray(), touching.Select(p => p.Item2.transform.position).ToArray());
                    continue;
                }
                root.position += moved;
                // Colliders under the moved body are measured again, so bodies handled later in
                // this step see it where it now is.
                for (int i = 0; i < solids.Length; i++)
                    if (Under(solids[i].transform, root)) bounds[i] = solids[i].bounds;
            }
            s_Contacts = contacts;
            foreach ((Collider own, Collider other, Vector3 velocity) in hits)
            {
                if (own && other)
                {
                    own.GetComponentInParent<Rigidbody>()?.gameObject.SendMessage("OnCollisionEnter", new Collision(other, velocity), SendMessageOptions.DontRequireReceiver);
                    (other.GetComponentInParent<Rigidbody>()?.gameObject ?? other.gameObject).SendMessage("OnCollisionEnter", new Collision(own, -velocity), SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // The fraction of a move by d along axis k at which box a touches box b on its way into b (deeper than the skin), or
        // null when it does not get into b, or is in it already.
        private static float? Entry(Bounds a, Bounds b, int k, float d)
        {
            for (int m = 0; m < 3; m++)
            {
                // Boxes that overlap by no more than the skin on another axis, such as two side by
                // side, never block each other.
                if (m != k && (a.max[m] <= b.min[m] + Skin || a.min[m] >= b.max[m] - Skin)) return null;
            }
            // For a running from x 0 to 1 towards b from 2 to 3 with d = 2, lo is 1.001 and hi
            // 2.999. That makes enter 0.5005 and the result 0.5, so a stops at 1 to 2, flush with
            // b's face.
            float lo = b.min[k] + Skin - a.max[k], hi = b.max[k] - Skin - a.min[k];
            float enter = (d > 0f ? lo : hi) / d;
            if (lo < 0f && hi > 0f || enter < 0f || enter >= 1f) return null;
            return Math.Max(0f, enter - Skin / Math.Abs(d));
        }

        private static bool Under(Transform t, Transform root)
        {
            for (; t is not null; t = t.m_Parent)
                if ((object)t == root) return true;
            return false;
        }

        private static bool Receives(Collider collider) =>
            collider.gameObject.m_Components.Any(c => c is MonoBehaviour &&
                new[] { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" }.Any(name => Messages.Find(c.GetType(), name, 1) != null));

        private static void Send((Collider trigger, Collider other) pair, string message)
        {
            pair.trigger.gameObject.SendMessage(message, pair.other, SendMessageOptions.DontRequireReceiver);
            pair.other.gameObject.SendMessage(message, pair.trigger, SendMessageOptions.DontRequireReceiver);
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            bool hitTriggers = triggers == QueryTriggerInteraction.Collide ||
                               (triggers == QueryTriggerInteraction.UseGlobal && QueriesHitTriggers);
            return Object.FindObjectsByType<Collider>(FindObjectsSortMode.InstanceID).Where(c =>
                c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0 && (hitTriggers || !c.isTrigger));
        }

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, triggers))
            {
                // Each collider is tested as its world box, so a ray can hit near a rotated
                // collider's corner where its shape has no surface.
                Bounds b = c.bounds;
                // As in Unity, a ray starting inside a collider does not hit it.
                if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) continue;
                Vector3 p = ray.GetPoint(d);
                hits.Add(new RaycastHit { m_Collider = c, distance = d, point = p, normal = FaceNormal(b, p) });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static Vector3 FaceNormal(Bounds b, Vector3 p)
        {
            // The normal points out of the face with the largest offset over extent. Centre 0,
            // extents (1, 2, 1) and point (1, 0.5, 0) give 1, 0.25 and 0, so the normal is (1, 0,
            // 0); a zero extent counts as 1.
            Vector3 local = p - b.center, ext = b.extents;
            int axis = 0;
            float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                float f = ext[i] > 0f ? Math.Abs(local[i]) / ext[i] : 1f;
                if (f > best) { best = f; axis = i; }
            }
            Vector3 n = Vector3.zero;
            n[axis] = local[axis] >= 0f ? 1f : -1f;
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        /// <summary>
        /// Sorted nearest first; Unity returns RaycastAll hits in no set order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The turned box is widened to a world-axis box, so colliders near its corners can be
            // found that the turned box misses.
            Bounds box = OrientedBoxBounds(center, halfExtents, orientation);
            return Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] found = OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        private static Bounds OrientedBoxBounds(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Vector3 ax = orientation * new Vector3(halfExtents.x, 0f, 0f);
            Vector3 ay = orientation * new Vector3(0f, halfExtents.y, 0f);
            Vector3 az = orientation * new Vector3(0f, 0f, halfExtents.z);
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(center, ext * 2f);
        }

        // Penetration of the two colliders' world boxes at the given poses: the shortest push that moves A out of B.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (colliderA == null || colliderB == null) return false;
            Bounds a = colliderA.BoundsAt(positionA, rotationA), b = colliderB.BoundsAt(positionB, rotationB);
            if (!a.Intersects(b)) return false;
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                // With a from 0 to 1 and b from 0.8 to 2 on x, up is 2 and down is 0.2. So A is
                // pushed 0.2 along -x, unless another axis is shallower.
                float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
                float depth = Math.Min(up, down);
                if (depth >= best) continue;
                best = depth;
                direction = Vector3.zero;
                direction[i] = up < down ? 1f : -1f;
            }
            distance = best;
            return best > 0f;
        }
    }
}
