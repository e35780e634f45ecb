/*
 * Gives a non-navigating object a permanent nav-mesh obstacle. Initialize finds the level's
 * BaseMap, creates the obstacle from the def's agent settings and enables it, and the obstacle is
 * re-triggered to carve whenever the actor moves. Done destroys it.
 */
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using UnityEngine;

namespace Base.Entities
{
    public class NavObstacleComponent : DefineableBehavior
    {
        public NavObstacleComponentDef NavObstDef => this.Def<NavObstacleComponentDef>();

        public new BaseMap Map { get; protected set; }
        public NavMeshMap NavMeshMap => (NavMeshMap) Map;
        public INavMesh INavMesh => NavMeshMap.INavMesh;
        public string AgentTypeName => NavObstDef.AgentType;
        public NavSettings AgentNavSettings => INavMesh.GetNavSettings(AgentTypeName);
        public NavObstacle NavObstacle { get; protected set; }

        public override void Initialize()
        {
            base.Initialize();

            InitNavObstacle();
        }

        public override void Done()
        {
            ClearNavObstacle();
            base.Done();
        }

        private void InitNavObstacle()
        {
            // Map must be set first, since INavMesh on the next line reaches the nav mesh through
            // it.
            Map = gameObject.LevelComponentOf().GetComponent<BaseMap>();
            NavObstacle = INavMesh.CreateNavObstacle(gameObject, AgentNavSettings);
            NavObstacle.SetEnabled(true);
            // Requires an ActorComponent on the same GameObject; if GetComponent returns null, the
            // subscription throws.
            GetComponent<ActorComponent>().ActorMovedEvent += OnActorMoved;
        }

        private void ClearNavObstacle()
        {
            // Relies on Initialize having created the obstacle.
            NavObstacle.Destroy();
        }

        private void OnActorMoved(ActorComponent actor, Vector3 oldPosition, Quaternion oldRotation)
        {
            // reset the state, because carving will not happen if the object is in the same position
            NavObstacle.SetEnabled(false);
            NavObstacle.SetEnabled(true);
        }
    }
}
