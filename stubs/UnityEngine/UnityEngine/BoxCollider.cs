// Stand-in of the Unity engine's BoxCollider: keeps its centre and size.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalShape => new Bounds(center, size);
    }
}
