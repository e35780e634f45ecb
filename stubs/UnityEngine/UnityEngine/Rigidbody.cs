// Stand-in of the Unity engine's Rigidbody: keeps its settings; nothing is simulated, so moves act on the transform at once and forces do nothing.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>
        /// Unity applies MovePosition and MoveRotation at the next physics step, and AddForce
        /// changes the velocity there; here the transform changes at once and forces are dropped.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) { }
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic
    }
}
