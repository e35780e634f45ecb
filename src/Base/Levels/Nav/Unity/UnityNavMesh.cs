using UnityEngine.AI;

namespace Base.Levels.Nav.Unity
{
    /// <summary>
    /// Reads the agent types set up for the engine's navigation.
    /// </summary>
    public class UnityNavMesh
    {
        /// <summary>
        /// The settings of the agent type of that name; null when there is none.
        /// </summary>
        public static NavSettings GetNavSettingsStatic(string name)
        {
            for (int i = 0; i < NavMesh.GetSettingsCount(); i++)
            {
                NavMeshBuildSettings settings = NavMesh.GetSettingsByIndex(i);
                if (NavMesh.GetSettingsNameFromID(settings.agentTypeID) == name)
                {
                    return new NavSettings
                    {
                        Name = name,
                        AgentRadius = settings.agentRadius,
                        AgentHeight = settings.agentHeight,
                        AgentMaxSlope = settings.agentSlope,
                        AgentClimb = settings.agentClimb
                    };
                }
            }
            return null;
        }
    }
}
