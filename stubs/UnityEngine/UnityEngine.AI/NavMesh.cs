// Stand-in of the Unity engine's UnityEngine.AI NavMesh: no navigation mesh is baked; it knows one agent type, id 0, under the engine's default name, and its build settings.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        private const string DefaultAgentName = "Humanoid";

        public static int GetSettingsCount() => 1;

        /// <summary>The settings of an agent type; an unknown id gives settings whose agentTypeID is -1.</summary>
        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID)
        {
            return agentTypeID == 0 ? NavMeshBuildSettings.Default : new NavMeshBuildSettings { agentTypeID = -1 };
        }

        public static NavMeshBuildSettings GetSettingsByIndex(int index) => index == 0 ? NavMeshBuildSettings.Default : new NavMeshBuildSettings { agentTypeID = -1 };

        public static string GetSettingsNameFromID(int agentTypeID) => agentTypeID == 0 ? DefaultAgentName : null;
    }
}
