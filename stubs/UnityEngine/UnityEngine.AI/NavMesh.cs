// Stand-in of the Unity engine's UnityEngine.AI NavMesh: no navigation mesh is baked; it knows one agent type, id 0, under the engine's default name and with the engine's default agent size.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        private static readonly NavMeshBuildSettings DefaultAgent = new NavMeshBuildSettings { agentTypeID = 0, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f };

        public static int GetSettingsCount() => 1;

        public static NavMeshBuildSettings GetSettingsByIndex(int index) => index == 0 ? DefaultAgent : new NavMeshBuildSettings { agentTypeID = -1 };

        /// <summary>The settings of an agent type; an unknown id gives settings whose agentTypeID is -1.</summary>
        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) => agentTypeID == 0 ? DefaultAgent : new NavMeshBuildSettings { agentTypeID = -1 };

        public static string GetSettingsNameFromID(int agentTypeID) => agentTypeID == 0 ? "Humanoid" : null;
    }
}
