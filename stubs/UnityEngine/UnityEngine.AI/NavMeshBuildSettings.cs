// Stand-in of the Unity engine's UnityEngine.AI NavMeshBuildSettings: the size and limits of a navigation agent type.
namespace UnityEngine.AI
{
    public struct NavMeshBuildSettings
    {
        internal static NavMeshBuildSettings Default => new NavMeshBuildSettings
        {
            agentTypeID = 0,
            agentRadius = 0.5f,
            agentHeight = 2f,
            agentSlope = 45f,
            agentClimb = 0.75f,
            minRegionArea = 2f,
            voxelSize = 0.1666667f,
            tileSize = 256
        };

        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
        public float ledgeDropHeight { get; set; }
        public float maxJumpAcrossDistance { get; set; }
        public float minRegionArea { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
        public bool overrideTileSize { get; set; }
        public int tileSize { get; set; }
    }
}
