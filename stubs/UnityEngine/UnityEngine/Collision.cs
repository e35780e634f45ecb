// Stand-in of the Unity engine's Collision and ContactPoint: what a collision message carries; nothing collides in the stand-in, so only code that builds one sends it.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }
}
