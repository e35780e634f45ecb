// Stand-in of the Unity engine's SkinnedMeshRenderer: keeps its mesh, root bone and local bounds; no skinning is done.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }

        /// <summary>No skinning: the baked mesh is a copy of the shared mesh.</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
        }
    }
}
