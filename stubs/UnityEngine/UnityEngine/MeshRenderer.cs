// Stand-in of the Unity engine's MeshRenderer: a Renderer whose local bounds are those of its object's MeshFilter mesh.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        public override Bounds localBounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
            }
        }
    }
}
