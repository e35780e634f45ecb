/*
 * A capsule given by the axis segment p0 to p1 and radius r. Each query finds the nearest point on
 * the axis and compares the squared distance with r squared.
 */
using UnityEngine;
namespace Base.Utils.Maths
{
    public struct Capsule
    {
        public Vector3 p0;
        public Vector3 p1;
        public float r;
        public Capsule(Vector3 p0, Vector3 p1, float r)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.r = r;
        }
        public float DistanceSqrToAxis(Vector3 p)
        {
            float t;
            Line.ClosestPoint(p0, p1, p, out t);
            // Lerp clamps t to [0, 1], so points past either end measure to p0 or p1, which gives
            // the rounded caps.
            var c = Vector3.Lerp(p0, p1, t);
            return (p - c).sqrMagnitude;
        }
        public bool OverlapPoint(Vector3 p)
        {
            var d2 = DistanceSqrToAxis(p);
            return d2 <= r * r;
        }
        // distance to surface
        public float DistanceToPoint(Vector3 p)
        {
            var d2 = DistanceSqrToAxis(p);
            // Points inside give a negative value, which is clamped to 0.
            return Mathf.Max(Mathf.Sqrt(d2) - r, 0);
        }
        public bool OverlapLine(Line l)
        {
            float t, s;
            Line.ClosestPoints(p0, p1, l.p0, l.p1, out t, out s);
            var c = Vector3.Lerp(p0, p1, t);
            // The other line's parameter s is used unclamped here. The line's closest point may
            // therefore lie beyond l.p0 or l.p1. OverlapSegment differs only by clamping it.
            var cc = Vector3.LerpUnclamped(l.p0, l.p1, s);
            return (cc - c).sqrMagnitude <= r * r;
        }
        public bool OverlapSegment(Line l)
        {
            float t, s;
            Line.ClosestPoints(p0, p1, l.p0, l.p1, out t, out s);
            var c = Vector3.Lerp(p0, p1, t);
            var cc = Vector3.Lerp(l.p0, l.p1, s);
            return (cc - c).sqrMagnitude <= r * r;
        }
    }
}
