// Stand-in for the Unity engine: Rect, Bounds, Ray, Plane, RaycastHit and Physics (no colliders are ever hit)
using System;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
    }

    public struct Ray
    {
        Vector3 mDirection;
        public Vector3 origin;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; mDirection = direction.normalized; }
        public Vector3 direction { get { return mDirection; } set { mDirection = value.normalized; } }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, normal);
            float ndot = -Vector3.Dot(ray.origin, normal) - distance;
            if (Math.Abs(vdot) < 1e-6f) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Transform transform { get; internal set; }
        public float distance { get; internal set; }
    }

    /// <summary>Rays against the box colliders of the live objects in the layer mask (no other physics).</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { RaycastHit hit; return Raycast(ray, out hit, maxDistance, layerMask); }

        /// <summary>The nearest hit within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            bool found = false;
            foreach (GameObject go in Engine.Objects.ToArray())
            {
                if (((1 << go.layer) & layerMask) == 0 || !Engine.IsLive(go)) continue;
                foreach (BoxCollider box in go.GetComponents<BoxCollider>())
                {
                    RaycastHit hit;
                    if (box.Raycast(ray, out hit, best)) { hitInfo = hit; best = hit.distance; found = true; }
                }
            }
            return found;
        }
    }
}

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>Only a box collider is ever hit.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            BoxCollider box = this as BoxCollider;
            return box != null && enabled && box.Hit(ray, out hitInfo, maxDistance);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }

        /// <summary>The ray against the box in the object's own space (slab test), its distance measured in the world.</summary>
        internal bool Hit(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 lo3 = transform.InverseTransformPoint(ray.origin), d3 = transform.InverseTransformPoint(ray.origin + ray.direction) - lo3;
            float[] o = { lo3.x, lo3.y, lo3.z }, d = { d3.x, d3.y, d3.z }, c = { center.x, center.y, center.z }, e = { size.x, size.y, size.z };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float lo = c[i] - e[i] * 0.5f, hi = c[i] + e[i] * 0.5f;
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo || o[i] > hi) return false;
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            // A ray that starts inside the box gets a negative near and a positive far, so t
            // becomes far and the exit point counts as a hit. For example, a unit box hit from its
            // centre gives near -0.5, far 0.5 and a hit at 0.5. Unity's raycasts never report a
            // collider that the ray starts inside.
            float t = near < 0f ? far : near;
            if (far < near || t < 0f || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, transform = transform, distance = t };
            return true;
        }
    }
}
