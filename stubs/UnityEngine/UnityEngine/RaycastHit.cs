// Stand-in of the Unity engine's RaycastHit: what a physics cast hit: the point, the surface normal, the distance along the cast and the collider, with its transform and rigidbody.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
    }
}
