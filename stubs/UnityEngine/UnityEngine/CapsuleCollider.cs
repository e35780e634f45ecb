// Stand-in of the Unity engine's CapsuleCollider: keeps its radius and height, along the local y axis.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override Bounds LocalShape => new Bounds(Vector3.zero, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
    }
}
