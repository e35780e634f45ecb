using UnityEngine;

namespace Base.Utils.Maths
{
    /// <summary>
    /// The segment from p0 to p1; a parameter t of 0 is p0 and 1 is p1.
    /// </summary>
    public struct Line
    {
        public Vector3 p0;
        public Vector3 p1;

        public Line(Vector3 p0, Vector3 p1)
        {
            this.p0 = p0;
            this.p1 = p1;
        }

        public Vector3 delta => p1 - p0;

        public float length => delta.magnitude;

        public Vector3 GetPoint(float t) => p0 + delta * t;

        public Vector3 GetPointAtDistance(float distance) => p0 + delta.normalized * distance;

        /// <summary>
        /// The parameter where the line meets the plane on which the coordinate of the axis (0, 1
        /// or 2) has the value; false when the line runs along the plane.
        /// </summary>
        public bool IntersectionWithCoordinatePlane(int axis, float value, out float t)
        {
            float d = delta[axis];
            if (Mathf.Approximately(d, 0f)) {
                t = 0f;
                return false;
            }
            t = (value - p0[axis]) / d;
            return true;
        }

        /// <summary>
        /// The parameter, clamped to the segment from a to b, of the point nearest to p.
        /// </summary>
        public static Vector3 ClosestPoint(Vector3 a, Vector3 b, Vector3 p, out float t)
        {
            Vector3 ab = b - a;
            float lengthSqr = ab.sqrMagnitude;
            t = lengthSqr > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSqr) : 0f;
            return a + ab * t;
        }

        /// <summary>
        /// The parameters of the nearest points between segment a0-a1 (t, clamped) and the line
        /// through b0-b1 (s, not clamped).
        /// </summary>
        public static void ClosestPoints(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, out float t, out float s)
        {
            Vector3 d1 = a1 - a0;
            Vector3 d2 = b1 - b0;
            Vector3 r = a0 - b0;
            float a = Vector3.Dot(d1, d1);
            float e = Vector3.Dot(d2, d2);
            float f = Vector3.Dot(d2, r);
            float c = Vector3.Dot(d1, r);
            float b = Vector3.Dot(d1, d2);
            float denom = a * e - b * b;
            if (a <= Mathf.Epsilon && e <= Mathf.Epsilon) {
                t = s = 0f;
                return;
            }
            if (a <= Mathf.Epsilon) {
                t = 0f;
                s = f / e;
                return;
            }
            if (e <= Mathf.Epsilon) {
                s = 0f;
                t = Mathf.Clamp01(-c / a);
                return;
            }
            t = denom > Mathf.Epsilon ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
            s = (b * t + f) / e;
        }
    }
}
