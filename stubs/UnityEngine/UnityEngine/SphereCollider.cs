// Stand-in of the Unity engine's SphereCollider: a sphere of its centre and radius, placed by the transform (the radius
// scaled by the largest axis of its scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override object ShapeKey => (center, radius);

        internal override List<Shape> WorldShapes()
        {
            Vector3 s = WorldScale;
            return new List<Shape> { Shape.Point(D3.From(transform.TransformPoint(center)), radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z))) };
        }
    }
}
