/*
 * An oriented box, stored as an axis-aligned box in its own unrotated frame plus a rotation about
 * that box's center. Incoming points for Contains, Encapsulate and IntersectLine are mapped into
 * the unrotated frame with ToUnrotated and then handled by the AABB. Corners are mapped back out
 * with Rotated. The pivot is the current center, so each Encapsulate that grows the AABB also
 * moves the point that later rotations turn about.
 */
using UnityEngine;
using Utl = Base.Utils.Maths.Utl;
namespace Base.Utils.Maths
{
    public struct Box
    {
        public Quaternion InverseRotation => Quaternion.Inverse(Rotation);
        public AABB AABB;
        public Quaternion Rotation;
        public Vector3 Min => AABB.Min;
        public Vector3 Max => AABB.Max;
        public Vector3 Center => AABB.Center;
        public Vector3 Extents => AABB.Extents;
        public Vector3 Size => AABB.Size;
        public bool IsEmpty => AABB.IsEmpty;
        public Box(AABB aabb, Quaternion rotation)
        {
            AABB = aabb;
            Rotation = rotation;
        }
        public static Box Empty() => new Box(AABB.Empty(), Quaternion.identity);
        public Vector3 ToUnrotated(Vector3 rotated)
        {
            var center = Center;
            // A NaN center returns the point unchanged, so NaN does not spread into the result.
            if (Utl.IsNaN(center))
            {
                return rotated;
            }
            return InverseRotation * (rotated - center) + center;
        }
        public Vector3 Rotated(Vector3 unrotated)
        {
            var center = Center;
            if (Utl.IsNaN(center))
            {
                return unrotated;
            }
            return Rotation * (unrotated - center) + center;
        }
        public bool Contains(Vector3 p)
        {
            p = ToUnrotated(p);
            return AABB.Contains(p);
        }
        public void Encapsulate(Vector3 p)
        {
            p = ToUnrotated(p);
            AABB.Encapsulate(p);
        }
        public void Encapsulate(Box b)
        {
            // Each of b's eight world-space corners is pulled into this box's frame. The result
            // bounds them under this box's rotation, so it can be larger than b itself.
            for (int i = 0; i < 8; i++)
            {
                Encapsulate(b.GetCorner(i));
            }
        }
        public Vector3 GetCorner(int index)
        {
            var corner = AABB.GetCorner(index);
            corner = Rotated(corner);
            return corner;
        }
        public bool IntersectLine(Vector3 p0, Vector3 p1, out float t0, out float t1)
        {
            // Rotating about a point is rigid and affine, so the parameters t0 and t1 along the
            // segment hold in both frames.
            return AABB.IntersectLine(ToUnrotated(p0), ToUnrotated(p1), out t0, out t1);
        }
        public override string ToString()
        {
            return $"Box min: {Min} max: {Max} rotation: {Rotation}";
        }
        public static Box FromMinMax(Vector3 min, Vector3 max) => FromMinMax(min, max, Quaternion.identity);
        public static Box FromMinMax(Vector3 min, Vector3 max, Quaternion rot)
        {
            return new Box(new AABB(min, max), rot);
        }
        public static Box FromCenterExtents(Vector3 center, Vector3 ext) => FromCenterExtents(center, ext, Quaternion.identity);
        public static Box FromCenterExtents(Vector3 center, Vector3 ext, Quaternion rot)
        {
            return new Box(AABB.FromCenterExtents(center, ext), rot);
        }
    }
}
