// Stand-in of the Unity engine's Rigidbody: keeps its settings; nothing is simulated, so moves and forces act on the transform at once or are kept.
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
        public bool detectCollisions { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float sleepThreshold { get; set; } = 0.005f;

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

        public void MovePosition(Vector3 position) => transform.position = position;

        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        /// <summary>Nothing is simulated: a force only changes the kept velocity.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.VelocityChange) velocity += force;
            else if (mode == ForceMode.Impulse && mass > 0f) velocity += force * (1f / mass);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) { }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }

        public void Sleep() { }

        public void WakeUp() { }

        public bool IsSleeping() => false;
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
        ContinuousDynamic,
        ContinuousSpeculative
    }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = FreezePositionX | FreezePositionY | FreezePositionZ,
        FreezeRotation = FreezeRotationX | FreezeRotationY | FreezeRotationZ,
        FreezeAll = FreezePosition | FreezeRotation
    }
}
