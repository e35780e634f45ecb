// Stand-in of the Unity engine's CapsuleCollider: keeps its centre, radius, height and axis (0 x, 1 y, 2 z).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Bounds LocalShape
        {
            get
            {
                float d = radius * 2f;
                float h = System.Math.Max(height, d);
                Vector3 size = direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
                return new Bounds(center, size);
            }
        }
    }
}
