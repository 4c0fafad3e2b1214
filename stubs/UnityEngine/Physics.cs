// Stand-in for the Unity engine API (colliders, Physics.Raycast, RaycastHit), written from the game's calls.
namespace UnityEngine
{
    /// <summary>A shape that rays hit; the base shape hits nothing.</summary>
    public class Collider : Component
    {
        private bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        /// <summary>Distance along the ray to where it enters the shape; a ray that starts inside does not hit.</summary>
        internal virtual bool Intersect(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }

        /// <summary>The ray in the object's local space (scale and rotation undone), with the same parameter along it.</summary>
        internal void ToLocal(Ray ray, out Vector3 origin, out Vector3 direction)
        {
            origin = transform.InverseTransformPoint(ray.origin);
            direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
        }

        internal static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private Vector3 _size = new Vector3(1f, 1f, 1f);

        public Vector3 center { get { return _center; } set { _center = value; } }

        public Vector3 size { get { return _size; } set { _size = value; } }

        internal override bool Intersect(Ray ray, out float distance)
        {
            Vector3 origin, direction;
            ToLocal(ray, out origin, out direction);
            Vector3 min = _center - _size * 0.5f, max = _center + _size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(origin, i), d = Axis(direction, i), lo = Axis(min, i), hi = Axis(max, i);
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far)
                    return false;
            }
            distance = near;
            return near >= 0f;
        }
    }

    public class CapsuleCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private float _radius = 0.5f;
        private float _height = 2f;
        private int _direction = 1;

        public Vector3 center { get { return _center; } set { _center = value; } }

        public float radius { get { return _radius; } set { _radius = value; } }

        public float height { get { return _height; } set { _height = value; } }

        /// <summary>The local axis of the capsule: 0 X, 1 Y, 2 Z.</summary>
        public int direction { get { return _direction; } set { _direction = value; } }

        internal override bool Intersect(Ray ray, out float distance)
        {
            Vector3 origin, direction;
            // Undoing the whole scale turns a capsule on a non-uniformly scaled object into a
            // stretched shape, unlike Unity, which keeps the capsule round and scales the radius
            // by the larger of the two scales across its axis.
            ToLocal(ray, out origin, out direction);
            Vector3 axis = _direction == 0 ? Vector3.right : _direction == 1 ? Vector3.up : Vector3.forward;
            float half = Mathf.Max(_height * 0.5f - _radius, 0f);
            Vector3 bottom = _center - axis * half;

            // A ray that starts inside does not hit; from outside, the capsule being convex, the ray enters
            // it where it first enters the side or one of the end spheres.
            distance = float.PositiveInfinity;
            Vector3 w = origin - bottom;
            if ((w - axis * Mathf.Clamp(Vector3.Dot(w, axis), 0f, 2f * half)).sqrMagnitude < _radius * _radius)
                return false;
            Vector3 dp = direction - axis * Vector3.Dot(direction, axis), wp = w - axis * Vector3.Dot(w, axis);
            float t;
            if (EnterQuadratic(Vector3.Dot(dp, dp), Vector3.Dot(dp, wp), Vector3.Dot(wp, wp) - _radius * _radius, out t))
            {
                float along = Vector3.Dot(w + direction * t, axis);
                if (along >= 0f && along <= 2f * half)
                    distance = t;
            }
            if (EnterSphere(origin, direction, bottom, out t))
                distance = Mathf.Min(distance, t);
            if (EnterSphere(origin, direction, bottom + axis * (2f * half), out t))
                distance = Mathf.Min(distance, t);
            return distance < float.PositiveInfinity;
        }

        private bool EnterSphere(Vector3 origin, Vector3 direction, Vector3 centre, out float t)
        {
            Vector3 m = origin - centre;
            return EnterQuadratic(Vector3.Dot(direction, direction), Vector3.Dot(m, direction), Vector3.Dot(m, m) - _radius * _radius, out t);
        }

        /// <summary>Smaller root of a t^2 + 2 b t + c = 0, when it lies ahead of the origin.</summary>
        private static bool EnterQuadratic(float a, float b, float c, out float t)
        {
            float disc = b * b - a * c;
            t = a > 1e-12f && disc >= 0f ? (-b - Mathf.Sqrt(disc)) / a : -1f;
            return t >= 0f;
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh _sharedMesh;

        public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; } }

        /// <summary>Möller–Trumbore against every triangle in world space, both faces.</summary>
        internal override bool Intersect(Ray ray, out float distance)
        {
            distance = float.PositiveInfinity;
            if (_sharedMesh == null || _sharedMesh.vertices == null || _sharedMesh.triangles == null)
                return false;
            // Both faces count here, so a ray from inside a closed mesh hits its surface; Unity by
            // default reports front faces only, because Physics.queriesHitBackfaces starts false.
            Vector3[] local = _sharedMesh.vertices;
            var world = new Vector3[local.Length];
            for (int i = 0; i < local.Length; i++)
                world[i] = transform.TransformPoint(local[i]);
            int[] tris = _sharedMesh.triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = world[tris[i]], e1 = world[tris[i + 1]] - a, e2 = world[tris[i + 2]] - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-12f)
                    continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f)
                    continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ray.direction, q) / det;
                if (v < 0f || u + v > 1f)
                    continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t >= 0f && t < distance)
                    distance = t;
            }
            return distance < float.PositiveInfinity;
        }
    }

    public struct RaycastHit
    {
        private Collider _collider;
        private Vector3 _point;
        private float _distance;

        internal RaycastHit(Collider collider, Vector3 point, float distance)
        {
            _collider = collider;
            _point = point;
            _distance = distance;
        }

        public Collider collider { get { return _collider; } }

        /// <summary>
        /// This stub always gives the collider's own Transform, unlike Unity, which gives the
        /// attached Rigidbody's Transform when there is one.
        /// </summary>
        public Transform transform { get { return _collider != null ? _collider.transform : null; } }

        public Vector3 point { get { return _point; } }

        public float distance { get { return _distance; } }
    }

    public class Physics
    {
        /// <summary>The nearest hit among the enabled colliders on active objects whose layer is in the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                float distance;
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                if (collider.Intersect(ray, out distance) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit(collider, ray.GetPoint(distance), distance);
                    found = true;
                }
            }
            return found;
        }
    }
}
