// Stand-in of the Unity engine's UnityEngine.AI NavMeshBuildSettings: the size and limits of a navigation agent type.
namespace UnityEngine.AI
{
    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
    }
}
