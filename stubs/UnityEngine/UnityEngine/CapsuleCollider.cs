// Stand-in of the Unity engine's CapsuleCollider: a capsule of its centre, radius and height along its local axis
// (direction 0, 1, 2: x, y, z), placed by the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override object ShapeKey => (center, radius, height, direction);

        internal override List<Shape> WorldShapes()
        {
            Vector3 s = WorldScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            float across = direction == 0 ? Mathf.Max(s.y, s.z) : direction == 2 ? Mathf.Max(s.x, s.y) : Mathf.Max(s.x, s.z);
            float r = radius * across;
            float half = Mathf.Max(0f, height * along * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 worldAxis = transform.rotation * axis;
            return new List<Shape> { Shape.Segment(D3.From(c - worldAxis * half), D3.From(c + worldAxis * half), r) };
        }
    }
}
