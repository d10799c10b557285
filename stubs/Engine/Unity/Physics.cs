// Stand-in for the Unity engine: colliders, ray and line casts against their boxes, and a CharacterController
// that slides along colliders, climbs steps up to stepOffset and lands on what is below it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) { return m.value; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Bounds LocalBox() { return default; }
        /// <summary>
        /// Every collider, including spheres, capsules and meshes, is tested as the axis-aligned
        /// world box around its shape in this stub, unlike Unity, which tests the shape itself.
        /// </summary>
        internal Bounds Box() { return transform.TransformBounds(LocalBox()); }
        internal bool Solid { get { return enabled && !isTrigger && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox() { return new Bounds(center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * radius * 2f); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds LocalBox()
        {
            var s = Vector3.one * radius * 2f;
            if (direction == 0) s.x = Math.Max(height, s.x); else if (direction == 1) s.y = Math.Max(height, s.y); else s.z = Math.Max(height, s.z);
            return new Bounds(center, s);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBox() { return sharedMesh != null ? sharedMesh.bounds : default; }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        static IEnumerable<Collider> Solids(int layerMask)
        {
            foreach (var go in StandIn.EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
                // CharacterController colliders are left out of every query here, so raycasts pass
                // through them, unlike Unity, where a raycast hits a CharacterController.
                foreach (var c in go.components) if (c is Collider col && col.Solid && !(col is CharacterController)) yield return col;
            }
        }

        /// <summary>Where the ray enters the box, with the face normal; false when it misses within maxDistance.</summary>
        static bool RayBox(Vector3 o, Vector3 d, Bounds b, float maxDistance, out float dist, out Vector3 normal)
        {
            // A ray that starts inside a box hits it at distance 0 with a zero normal in this
            // stub, unlike Unity, which does not report a collider that contains the ray's origin.
            float tmin = 0f, tmax = maxDistance; normal = Vector3.zero; dist = 0f;
            var n = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float oo = o[axis], dd = d[axis], lo = b.min[axis], hi = b.max[axis];
                if (Math.Abs(dd) < 1e-9f) { if (oo < lo || oo > hi) return false; continue; }
                float t1 = (lo - oo) / dd, t2 = (hi - oo) / dd;
                float sign = -1f;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; sign = 1f; }
                if (t1 > tmin) { tmin = t1; n = Vector3.zero; n[axis] = sign; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            dist = tmin; normal = n;
            return true;
        }

        /// <summary>
        /// The q argument is ignored and trigger colliders are never hit in this stub, unlike
        /// Unity, where UseGlobal follows Physics.queriesHitTriggers, which is true by default.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var d = direction.normalized;
            bool any = false;
            foreach (var c in Solids(layerMask))
            {
                if (RayBox(origin, d, c.Box(), maxDistance, out var dist, out var normal) && (!any || dist < hitInfo.distance))
                {
                    any = true;
                    hitInfo = new RaycastHit { point = origin + d * dist, normal = normal, distance = dist, collider = c };
                }
            }
            return any;
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) { return Linecast(start, end, out _, layerMask); }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            var d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask);
        }

        internal static List<(Collider c, Bounds b)> Boxes(Collider except)
        {
            var list = new List<(Collider, Bounds)>();
            foreach (var c in Solids(AllLayers)) if (c != except) list.Add((c, c.Box()));
            return list;
        }
    }

    [RequireComponent(typeof(Transform))]
    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public float stepOffset { get; set; } = 0.3f;
        /// <summary>
        /// slopeLimit and skinWidth are stored but never read by Move in this stub, unlike Unity,
        /// where slopeLimit stops the controller from climbing steeper slopes.
        /// </summary>
        public float slopeLimit { get; set; } = 45f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        internal override Bounds LocalBox() { return new Bounds(center, new Vector3(radius * 2f, height, radius * 2f)); }

        /// <summary>
        /// Move sends no OnControllerColliderHit message in this stub, unlike Unity, which sends
        /// one for colliders hit during the move.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            if (motion.magnitude < minMoveDistance) { velocity = Vector3.zero; return collisionFlags; }
            var start = transform.position;
            // Move collides with solid colliders on every layer here and ignores per-layer
            // collision settings, unlike Unity, which honours Physics.IgnoreLayerCollision.
            var boxes = Physics.Boxes(this);
            float x = start.x, z = start.z;
            float feet = start.y + center.y - height * 0.5f;
            var flags = CollisionFlags.None;

            // ---- horizontal, in steps no longer than half the radius
            var h = new Vector2(motion.x, motion.z);
            int steps = Math.Max(1, (int)Math.Ceiling(h.magnitude / Math.Max(0.01f, radius * 0.5f)));
            for (int s = 0; s < steps; s++)
            {
                x += h.x / steps; z += h.y / steps;
                for (int pass = 0; pass < 3; pass++)
                {
                    bool pushed = false;
                    float stepTop = feet;
                    foreach (var (_, b) in boxes)
                    {
                        if (b.min.y >= feet + height || b.max.y <= feet + 0.001f) continue;
                        if (!CircleHitsRect(x, z, radius, b, out var px, out var pz)) continue;
                        if (b.max.y <= feet + stepOffset && HasHeadroom(boxes, x, z, b.max.y)) { stepTop = Math.Max(stepTop, b.max.y); continue; }
                        x = px; z = pz; pushed = true; flags |= CollisionFlags.Sides;
                    }
                    feet = stepTop;
                    if (!pushed) break;
                }
            }

            // ---- vertical
            float dy = motion.y;
            bool grounded = false;
            if (dy <= 0f)
            {
                float target = feet + dy, support = float.NegativeInfinity;
                foreach (var (_, b) in boxes)
                {
                    if (b.max.y > feet + 0.01f || b.max.y < target - 0.001f) continue;
                    if (!CircleHitsRect(x, z, radius * 0.9f, b, out _, out _)) continue;
                    support = Math.Max(support, b.max.y);
                }
                if (!float.IsNegativeInfinity(support)) { feet = support; grounded = true; flags |= CollisionFlags.Below; }
                else feet = target;
            }
            else
            {
                float head = feet + height, ceiling = float.PositiveInfinity;
                foreach (var (_, b) in boxes)
                {
                    if (b.min.y < head - 0.01f || b.min.y > head + dy) continue;
                    if (!CircleHitsRect(x, z, radius * 0.9f, b, out _, out _)) continue;
                    ceiling = Math.Min(ceiling, b.min.y);
                }
                if (!float.IsPositiveInfinity(ceiling)) { feet = ceiling - height; flags |= CollisionFlags.Above; }
                else feet += dy;
            }

            var end = new Vector3(x, feet - center.y + height * 0.5f, z);
            transform.position = end;
            velocity = Time.deltaTime > 0f ? (end - start) / Time.deltaTime : Vector3.zero;
            isGrounded = grounded;
            collisionFlags = flags;
            return flags;
        }

        bool HasHeadroom(List<(Collider c, Bounds b)> boxes, float x, float z, float newFeet)
        {
            foreach (var (_, b) in boxes)
                if (b.max.y > newFeet + 0.001f && b.min.y < newFeet + height && CircleHitsRect(x, z, radius, b, out _, out _)) return false;
            return true;
        }

        /// <summary>Whether a circle in the xz plane overlaps the box's footprint, and where it would be pushed out to.</summary>
        static bool CircleHitsRect(float x, float z, float r, Bounds b, out float px, out float pz)
        {
            float qx = Math.Max(b.min.x, Math.Min(x, b.max.x)), qz = Math.Max(b.min.z, Math.Min(z, b.max.z));
            float dx = x - qx, dz = z - qz, d2 = dx * dx + dz * dz;
            px = x; pz = z;
            if (d2 >= r * r) return false;
            if (d2 > 1e-10f)
            {
                float d = (float)Math.Sqrt(d2);
                px = qx + dx / d * r; pz = qz + dz / d * r;
                return true;
            }
            // centre inside the footprint: out through the nearest side
            float l = x - b.min.x, rr = b.max.x - x, bk = z - b.min.z, f = b.max.z - z;
            float m = Math.Min(Math.Min(l, rr), Math.Min(bk, f));
            if (m == l) px = b.min.x - r; else if (m == rr) px = b.max.x + r; else if (m == bk) pz = b.min.z - r; else pz = b.max.z + r;
            return true;
        }
    }
}
