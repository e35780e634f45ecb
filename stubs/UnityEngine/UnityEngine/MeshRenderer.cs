// Stand-in of the Unity engine's MeshRenderer: a Renderer whose local bounds are those of its object's MeshFilter mesh.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        private Bounds? _localBounds;

        public override Bounds localBounds
        {
            get
            {
                if (_localBounds.HasValue) return _localBounds.Value;
                MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
            }
            set => _localBounds = value;
        }

        public Mesh additionalVertexStreams { get; set; }
    }
}
