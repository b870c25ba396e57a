// Stand-in for UnityEngine's physics (Unity engine): box and sphere colliders with world bounds, raycasts and trigger overlaps.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// Bounds are given here whether or not the collider is enabled or its object active, while
        /// Unity returns empty bounds in those cases.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // A ray that starts inside the collider does not hit it, as in Unity.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !go.activeInHierarchy || !Hit(ray, out float d) || d > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this };
            return true;
        }
        internal virtual bool Hit(Ray ray, out float distance) { distance = 0f; return false; }

        // Spheres against spheres by distance; anything else by world bounds, which must overlap by more than a hair.
        internal static bool Overlap(Collider a, Bounds ab, Collider b, Bounds bb)
        {
            // Boxes enter these tests only through their axis-aligned world bounds, so a rotated
            // box covers more space here than in Unity, which tests the box's true shape; a sphere
            // likewise counts as the sphere whose radius is half its bounds' x size.
            const float e = 1e-4f;
            if (a is SphereCollider sa && b is SphereCollider sb)
                return (ab.center - bb.center).magnitude < sa.WorldRadius + sb.WorldRadius - e;
            if (a is SphereCollider || b is SphereCollider)
            {
                var (sphere, box) = a is SphereCollider ? (ab, bb) : (bb, ab);
                Vector3 c = sphere.center, lo = box.min, hi = box.max;
                var nearest = new Vector3(Mathf.Clamp(c.x, lo.x, hi.x), Mathf.Clamp(c.y, lo.y, hi.y), Mathf.Clamp(c.z, lo.z, hi.z));
                return (c - nearest).magnitude < sphere.extents.x - e;
            }
            Vector3 amin = ab.min, amax = ab.max, bmin = bb.min, bmax = bb.max;
            return amin.x < bmax.x - e && bmin.x < amax.x - e && amin.y < bmax.y - e && bmin.y < amax.y - e && amin.z < bmax.z - e && bmin.z < amax.z - e;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 h = size * 0.5f, lo = Vector3.one * float.MaxValue, hi = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    var p = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                    lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                    hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }

        // The ray is carried into the box's own space, where the box is axis-aligned; the distance along it stays the same.
        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            var local = new Ray { origin = o, direction = transform.InverseTransformPoint(ray.origin + ray.direction) - o };
            var box = new Bounds(center, size);
            return box.IntersectRay(local, out distance) && !box.Contains(o);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius));

        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 m = ray.origin - transform.TransformPoint(center);
            float r = WorldRadius, b = Vector3.Dot(m, ray.direction), c = Vector3.Dot(m, m) - r * r, disc = b * b - c;
            distance = -b - (float)Math.Sqrt(Math.Max(disc, 0f));
            return disc >= 0f && c > 0f && distance >= 0f;
        }
    }

    public static class Physics
    {
        // The nearest hit among enabled colliders on active objects whose layer is in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool any = false;
            foreach (var c in EngineLoop.colliders)
            {
                if ((layerMask & 1 << c.go.layer) == 0 || c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (c.Raycast(ray, out var hit, maxDistance) && (!any || hit.distance < hitInfo.distance)) { hitInfo = hit; any = true; }
            }
            return any;
        }
    }
}
