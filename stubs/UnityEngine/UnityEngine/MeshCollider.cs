// Stand-in of the Unity engine's MeshCollider: keeps its mesh and cooking settings.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public MeshColliderCookingOptions cookingOptions { get; set; }

        internal override Bounds LocalShape => sharedMesh != null ? sharedMesh.bounds : default;
    }

    [System.Flags]
    public enum MeshColliderCookingOptions
    {
        None = 0
    }
}
