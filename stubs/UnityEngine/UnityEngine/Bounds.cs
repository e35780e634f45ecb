// Stand-in of the Unity engine's Bounds: an axis-aligned 3D box (center and extents), computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
        public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public void Expand(float amount)
        {
            amount *= 0.5f;
            m_Extents += new Vector3(amount, amount, amount);
        }

        public void Expand(Vector3 amount) => m_Extents += amount * 0.5f;

        public bool Intersects(Bounds bounds)
            => min.x <= bounds.max.x && max.x >= bounds.min.x
            && min.y <= bounds.max.y && max.y >= bounds.min.y
            && min.z <= bounds.max.z && max.z >= bounds.min.z;

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public Vector3 ClosestPoint(Vector3 point) => Vector3.Max(min, Vector3.Min(max, point));

        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        public bool IntersectRay(Ray ray, out float distance)
        {
            // Slab test: the ray's parameter range inside each pair of parallel faces.
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector3 lo = min, hi = max;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1E-12f)
                {
                    if (o < lo[i] || o > hi[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o) / d, t2 = (hi[i] - o) / d;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    distance = 0f;
                    return false;
                }
            }
            if (tMax < 0f)
            {
                distance = 0f;
                return false;
            }
            distance = tMin < 0f ? 0f : tMin;
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs) => lhs.center == rhs.center && lhs.extents == rhs.extents;
        public static bool operator !=(Bounds lhs, Bounds rhs) => !(lhs == rhs);

        public bool Equals(Bounds other) => center.Equals(other.center) && extents.Equals(other.extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        /// <summary>
        /// HashCode.Combine seeds its result per process, so the same box hashes differently from
        /// run to run, unlike Unity, which XORs the centre's hash with the extents' hash shifted
        /// left by two, a value that stays the same across runs.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(m_Center, m_Extents);
        public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
    }
}
