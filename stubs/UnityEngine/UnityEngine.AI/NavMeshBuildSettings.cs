// Stand-in of the Unity engine's UnityEngine.AI NavMeshBuildSettings: the build settings of a navigation agent type.
namespace UnityEngine.AI
{
    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
    }
}
