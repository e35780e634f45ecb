// Stand-in of the engine maker's navigation components (UnityEngine.AI NavMeshLink): a link between two points that keeps its settings; nothing navigates it.
namespace UnityEngine.AI
{
    public class NavMeshLink : Behaviour
    {
        public int agentTypeID { get; set; }
        public Vector3 startPoint { get; set; } = new Vector3(0f, 0f, -2.5f);
        public Vector3 endPoint { get; set; } = new Vector3(0f, 0f, 2.5f);
        public float width { get; set; }
        public int costModifier { get; set; } = -1;
        public bool bidirectional { get; set; } = true;
        public bool autoUpdate { get; set; }
        public int area { get; set; }

        public void UpdateLink() { }
    }
}
