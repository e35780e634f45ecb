// Stand-in of the Unity engine's Collision and ContactPoint: what a collision message carries; nothing collides in the stand-in, so only code that builds one sends it.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public int contactCount => contacts.Length;

        public ContactPoint GetContact(int index) => contacts[index];
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float separation { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }
}
