// Stand-in of the engine maker's navigation components (UnityEngine.AI NavMeshSurface): a surface that keeps its build settings; no mesh is baked.
namespace UnityEngine.AI
{
    public class NavMeshSurface : Behaviour
    {
        public int agentTypeID { get; set; }
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; } = new Vector3(0f, 2f, 0f);
        public LayerMask layerMask { get; set; } = -1;
        public int defaultArea { get; set; }

        public void BuildNavMesh() { }

        public void RemoveData() { }
    }
}
