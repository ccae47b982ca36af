// Stand-in for the Unity engine (not the real engine): colliders, rigidbodies and bounds-based raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A collider is its axis-aligned bounds: rays and triggers test those.</summary>
    public class Collider : Component
    {
        bool _enabled = true;
        bool _isTrigger;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool isTrigger
        {
            get { return _isTrigger; }
            set { _isTrigger = value; }
        }

        public virtual Bounds bounds
        {
            // A zero-size box at the transform's position serves every collider type without its
            // own override; in Unity a collider's bounds cover its actual shape.
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class CapsuleCollider : Collider
    {
        float _height = 2f;
        float _radius = 0.5f;
        Vector3 _center;
        int _direction = 1;

        public float height { get { return _height; } set { _height = value; } }
        public float radius { get { return _radius; } set { _radius = value; } }
        /// <summary>Offset from the transform's position.</summary>
        public Vector3 center { get { return _center; } set { _center = value; } }
        /// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get { return _direction; } set { _direction = value; } }

        public override Bounds bounds
        {
            get
            {
                float along = Math.Max(_height * 0.5f, _radius);
                var ext = new Vector3(_radius, _radius, _radius);
                if (_direction == 0) ext.x = along;
                else if (_direction == 2) ext.z = along;
                else ext.y = along;
                // The box ignores the transform's rotation and scale, both of which Unity's
                // capsule bounds take into account.
                return new Bounds(transform.position + _center, ext * 2f);
            }
        }
    }

    public class Rigidbody : Component
    {
        bool _isKinematic;

        /// <summary>
        /// Only this flag is kept: this Rigidbody has no mass, velocity or forces, unlike Unity's.
        /// </summary>
        public bool isKinematic
        {
            get { return _isKinematic; }
            set { _isKinematic = value; }
        }
    }

    public struct RaycastHit
    {
        internal Vector3 _point;
        internal float _distance;
        internal Collider _collider;

        public Vector3 point { get { return _point; } }
        public float distance { get { return _distance; } }
        public Collider collider { get { return _collider; } }
        /// <summary>
        /// Always the collider's own transform; in Unity this is the transform of the attached
        /// Rigidbody when there is one.
        /// </summary>
        public Transform transform { get { return _collider != null ? _collider.transform : null; } }
    }

    public static class Physics
    {
        /// <summary>Every layer but 2 (Ignore Raycast).</summary>
        const int DefaultMask = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = Cast(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        /// <summary>All hits along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return Cast(ray, float.PositiveInfinity, DefaultMask).ToArray();
        }

        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var o in Engine.Snapshot())
            {
                var col = o as Collider;
                if (col == null || col.destroyed || !col.enabled || col.gameObject == null)
                    continue;
                if (!Engine.IsLiveInScene(col.gameObject) || (layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                float t;
                if (HitBox(ray, col.bounds, out t) && t <= maxDistance)
                    hits.Add(new RaycastHit { _point = ray.origin + ray.direction * t, _distance = t, _collider = col });
            }
            hits.Sort((a, b) => a._distance.CompareTo(b._distance));
            return hits;
        }

        /// <summary>Slab test; a ray that starts inside the box does not hit it.</summary>
        static bool HitBox(Ray ray, Bounds box, out float t)
        {
            t = 0;
            if (box.ContainsStrictly(ray.origin))
                return false;
            Vector3 o = ray.origin, d = ray.direction, min = box.min, max = box.max;
            float tmin = 0, tmax = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(da) < 1e-12f)
                {
                    if (oa < lo || oa > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) tmin = t1;
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax)
                    return false;
            }
            t = tmin;
            return true;
        }
    }
}
