// Stand-in of the Unity engine's UnityEngine.AI NavMesh: no navigation mesh is baked; it knows one agent type, id 0, under the engine's default name.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        /// <summary>The settings of an agent type; an unknown id gives settings whose agentTypeID is -1.</summary>
        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID)
        {
            return agentTypeID == 0 ? new NavMeshBuildSettings() : new NavMeshBuildSettings { agentTypeID = -1 };
        }

        public static string GetSettingsNameFromID(int agentTypeID) => agentTypeID == 0 ? "Humanoid" : null;
    }
}
