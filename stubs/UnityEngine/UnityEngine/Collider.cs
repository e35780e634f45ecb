// Stand-in of the Unity engine's Collider: keeps its settings; there is no physics scene, so nothing collides or is hit.
namespace UnityEngine
{
    public class Collider : Component
    {
        private Bounds? _bounds;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The world bounds of the shape: set ones, else the local shape placed by the transform.</summary>
        public Bounds bounds
        {
            get
            {
                if (_bounds.HasValue) return _bounds.Value;
                Bounds local = LocalShape;
                Vector3 scale = transform.lossyScale;
                Vector3 size = new Vector3(Mathf.Abs(local.size.x * scale.x), Mathf.Abs(local.size.y * scale.y), Mathf.Abs(local.size.z * scale.z));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
            set => _bounds = value;
        }

        internal virtual Bounds LocalShape => default;

        /// <summary>No physics scene: a ray never hits the collider.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }
    }
}
