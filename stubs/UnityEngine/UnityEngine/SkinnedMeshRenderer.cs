// Stand-in of the Unity engine's SkinnedMeshRenderer: keeps its mesh, bones and root bone; no skinning is done.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        private Bounds? _localBounds;

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }

        public override Bounds localBounds
        {
            get => _localBounds ?? (sharedMesh != null ? sharedMesh.bounds : default);
            set => _localBounds = value;
        }

        /// <summary>No skinning: the baked mesh is a copy of the shared mesh.</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
        }

        public float GetBlendShapeWeight(int index) => 0f;
        public void SetBlendShapeWeight(int index, float value) { }
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }
}
