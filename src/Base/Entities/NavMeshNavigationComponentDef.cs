/*
 * Holds a nav-mesh agent's configuration and resolves its area names and agent settings against a
 * nav mesh on first request, caching the results on the def.
 */
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Entities
{
    [CreateAssetMenu(fileName = "NavMeshNavigationComponentDef", menuName = "Defs/Entities/NavMeshNavigationComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class NavMeshNavigationComponentDef : NavigationComponentDef
    {
        public string[] NavAreas;
        public string AgentType;
        public bool CreateNavObstacle;
        public NavMeshAreasDef NavMeshAreasDef;
        public bool SnapPathToFloor;

        protected NavAreas _navAreas;
        protected NavSettings _navSettigns;

        public NavAreas GetNavAreas(INavMesh navMesh)
        {
            // An empty result is recomputed on every call; a non-empty one is kept, whatever
            // navMesh is passed later.
            if (_navAreas.Empty)
            {
                _navAreas = navMesh.GetNavAreas(NavAreas);
            }

            return _navAreas;
        }

        public NavSettings GetAgentSettings(INavMesh navMesh)
        {
            // Resolved once; later calls ignore the navMesh argument.
            if (_navSettigns == null)
            {
                _navSettigns = navMesh.GetNavSettings(AgentType);
            }

            return _navSettigns;
        }
    }
}
