// Stand-in of the Unity engine's MeshFilter: holds its object's mesh; `mesh` gives the filter's own copy.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;
        private bool _instanced;

        public Mesh sharedMesh
        {
            get => _mesh;
            set
            {
                _mesh = value;
                _instanced = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!_instanced && _mesh != null)
                {
                    Mesh copy = new Mesh { name = _mesh.name + " Instance" };
                    copy.CopyFrom(_mesh);
                    _mesh = copy;
                    _instanced = true;
                }
                return _mesh;
            }
            set => sharedMesh = value;
        }
    }
}
