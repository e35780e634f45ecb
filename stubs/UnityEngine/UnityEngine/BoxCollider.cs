// Stand-in of the Unity engine's BoxCollider: a box of its centre and size, placed by the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override object ShapeKey => (center, size);

        internal override List<Shape> WorldShapes() => new List<Shape> { WorldBox(center, size) };
    }
}
