// Stand-in of the Unity engine's Plane: a unit normal and a distance from the origin, computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Plane
    {
        /// <summary>
        /// The distance is written in the current culture at full precision, unlike Unity, which
        /// uses fixed decimals and the invariant culture.
        /// </summary>
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;

        public bool Raycast(Ray ray, out float enter)
        {
            float denom = Vector3.Dot(ray.direction, m_Normal);
            float originToPlane = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(denom, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = originToPlane / denom;
            return enter > 0f;
        }

        public override string ToString() => "(normal:" + m_Normal + ", distance:" + m_Distance + ")";
    }
}
