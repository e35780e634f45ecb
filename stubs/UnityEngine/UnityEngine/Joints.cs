// Stand-in of the Unity engine's joints (Joint, CharacterJoint, SpringJoint) and their limit structs: they keep their settings; nothing is simulated.
namespace UnityEngine
{
    /// <summary>
    /// This class carries no RequireComponent, so AddComponent adds no Rigidbody beside a joint,
    /// unlike Unity, whose joints require one.
    /// </summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public Vector3 connectedAnchor { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public float massScale { get; set; } = 1f;
        public float connectedMassScale { get; set; } = 1f;
    }

    public class CharacterJoint : Joint
    {
        public Vector3 swingAxis { get; set; } = Vector3.up;
        public SoftJointLimitSpring twistLimitSpring { get; set; }
        public SoftJointLimit lowTwistLimit { get; set; }
        public SoftJointLimit highTwistLimit { get; set; }
        public SoftJointLimitSpring swingLimitSpring { get; set; }
        public SoftJointLimit swing1Limit { get; set; }
        public SoftJointLimit swing2Limit { get; set; }
        public bool enableProjection { get; set; }
        public float projectionDistance { get; set; } = 0.1f;
        public float projectionAngle { get; set; } = 180f;
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float maxDistance { get; set; }
    }

    public struct SoftJointLimit
    {
        public float limit { get; set; }
        public float bounciness { get; set; }
    }

    public struct SoftJointLimitSpring
    {
        public float spring { get; set; }
        public float damper { get; set; }
    }
}
