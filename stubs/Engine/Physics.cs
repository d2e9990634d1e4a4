// Stand-in for the Unity engine's colliders and Physics queries: plain working replacement, not the real engine (searches live colliders by world bounds).
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        /// <summary>World-space, axis-aligned bounds; a point at the object's position unless the shape says more.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Vector3 ClosestPointOnBounds(Vector3 p) => bounds.ClosestPoint(p);

        /// <summary>The axis-aligned box around a local box, placed by the transform.</summary>
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(Corner(i), size * 0.5f)));
            return b;
        }
        internal static Vector3 Corner(int i) => new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh == null ? base.bounds : WorldBox(sharedMesh.bounds.center, sharedMesh.bounds.size);
    }

    /// <summary>
    /// This has no members at all. There is no mass, velocity or gravity, so nothing moves, unlike
    /// Unity's Rigidbody.
    /// </summary>
    public class Rigidbody : Component { }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
    }

    /// <summary>Queries test world bounds (axis-aligned) of enabled colliders on active objects in the mask's layers.</summary>
    public static class Physics
    {
        private static Collider[] Live(int mask) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0).ToArray();

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = ~0)
        {
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++) box.Encapsulate(center + orientation * Vector3.Scale(Collider.Corner(i), halfExtents));
            Collider[] found = Live(mask).Where(c => c.bounds.Intersects(box)).ToArray();
            int n = System.Math.Min(found.Length, results.Length);
            System.Array.Copy(found, results, n);
            return n;
        }

        /// <summary>The nearest hit on a collider's world bounds.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = ~4)
        {
            hitInfo = default;
            bool any = false;
            Vector3 d = direction.normalized;
            foreach (Collider c in Live(layerMask))
                if (Slab(c.bounds, origin, d, out float t, out Vector3 n) && t <= maxDistance && (!any || t < hitInfo.distance))
                {
                    any = true;
                    hitInfo = new RaycastHit { collider = c, distance = t, point = origin + d * t, normal = n };
                }
            return any;
        }

        private static bool Slab(Bounds b, Vector3 o, Vector3 d, out float tHit, out Vector3 normal)
        {
            float tMin = 0f, tMax = float.PositiveInfinity;
            normal = -d;
            tHit = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < b.min[i] || o[i] > b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; normal = Vector3.zero; normal[i] = d[i] > 0f ? -1f : 1f; }
                tMax = System.Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            // An origin inside the bounds keeps tMin at 0 and the normal at -d, so a ray starting
            // at a box's centre hits it at distance 0. Unity's Raycast does not report colliders
            // that contain the ray's origin.
            tHit = tMin;
            return true;
        }
    }
}
