/*
 * Moves an actor over a nav mesh. The def supplies the agent type and the nav areas the actor may
 * use, area data turns those areas into speeds along a path, and an optional nav obstacle lets the
 * actor carve the mesh around itself. Initialize loads the nav areas. OnActorInitialized then
 * creates the obstacle and subscribes to the actor's moves, and Done destroys the obstacle.
 * Whenever the allowed areas change, the current path request is replaced, because each request
 * captures the areas it was created with.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

namespace Base.Entities
{
    [RequireComponent(typeof(ActionComponent))]
    public class NavMeshNavigationComponent : NavigationComponent
    {
        public NavMeshNavigationComponentDef NavMeshDef => this.Def<NavMeshNavigationComponentDef>();

        public NavMeshPathRequest CurrentNavPath => (NavMeshPathRequest) CurrentPath;
        /// <summary>
        /// This is a cast, not a conversion, so the map must be a NavMeshMap; otherwise every
        /// nav-mesh member here throws an InvalidCastException.
        /// </summary>
        public new NavMeshMap NavMeshMap => (NavMeshMap) Map;
        public INavMesh INavMesh => NavMeshMap.INavMesh;
        public string AgentTypeName => NavMeshDef.AgentType;
        /// <summary>
        /// Looked up from the nav mesh by agent type name on every access, not cached.
        /// </summary>
        public NavSettings AgentNavSettings => INavMesh.GetNavSettings(AgentTypeName);
        public NavObstacle NavObstacle { get; protected set; }
        public bool ShouldCarveNavMesh { get; protected set; }
        public NavAreas NavAreas { get; protected set; }

        public LayerMask WalkableLayers => NavMeshMap.GetWalkableLayerMask(AgentNavSettings);
        /// <summary>
        /// A bitwise intersection that keeps only layers that are both walkable for this agent and
        /// marked as floor by the map.
        /// </summary>
        public LayerMask FloorLayers => WalkableLayers & NavMeshMap.FloorLayers;
        public bool SnapPathToFloor => NavMeshDef.SnapPathToFloor;

        public override void Initialize()
        {
            base.Initialize();
            NavAreas = NavMeshDef.GetNavAreas(INavMesh);
        }

        public override void Done()
        {
            ClearNavObstacle();
            base.Done();
        }

        public override void OnActorInitialized(ActorComponent actor)
        {
            base.OnActorInitialized(actor);

            // The obstacle is made here, not in Initialize, because it subscribes to the actor's
            // move event.
            InitNavObstacle(actor);
        }

        protected void InitNavObstacle(ActorComponent actor)
        {
            if (!NavMeshDef.CreateNavObstacle) return;

            // Carving is turned on only when the def asks for an obstacle; otherwise NavObstacle
            // stays null and the carve flag stays false.
            ShouldCarveNavMesh = true;
            NavObstacle = INavMesh.CreateNavObstacle(gameObject, AgentNavSettings);
            actor.ActorMovedEvent += OnActorMoved;
        }

        public void SetShouldCarveNavMesh(bool shouldCarve)
        {
            ShouldCarveNavMesh = shouldCarve;
            // Without an obstacle only the flag is stored.
            NavObstacle?.SetEnabled(ShouldCarveNavMesh);
        }

        public override PathRequest CreatePathRequest()
        {
            return new NavMeshPathRequest(NavAreas, NavMeshMap);
        }

        protected override float GetSpeedAlongSegment(int segment, float distance)
        {
            NavAreas areas;
            // A segment that crosses a nav link takes its speed from the link's areas instead of
            // sampling the mesh.
            NavLink link = CurrentNavPath.GetLinkForSegment(segment);

            if (link != null)
            {
                areas = link.GetValidAreas();
            }
            else
            {
                var from = CurrentNavPath.Path[segment].Position;
                var to = CurrentNavPath.Path[segment + 1].Position;
                // Samples the point distance units along the straight segment; e.g. from (0,0,0)
                // to (10,0,0) with distance 3 gives (3,0,0). The path needs a point at segment +
                // 1.
                Vector3 point = from + (to - from).normalized * distance;
                areas = INavMesh.GetNavMeshAreaAt(point, CurrentNavPath.NavAreas);
            }

            return GetSpeedOnArea(areas);
        }

        public virtual float GetSpeedOnArea(NavAreas areas)
        {
            NavAreaData areaData = NavMeshDef.NavMeshAreasDef?.GetAreaData(areas, INavMesh);
            var speed = BaseSpeed;

            if (areaData != null)
            {
                // E.g. BaseSpeed 4, SpeedBase 1 and SpeedFactor 0.5 give 1 + 0.5 * 4 = 3; without
                // area data the speed stays BaseSpeed.
                speed = areaData.SpeedBase + areaData.SpeedFactor * speed;
            }

            return speed;
        }

        public float ValidPositionDelta()
        {
            return NavMeshMap.ValidPositionDelta(AgentNavSettings);
        }

        public bool ValidPosition(Vector3 pos, float maxDist = 0)
        {
            return NavMeshMap.ValidPosition(pos, NavAreas, AgentNavSettings, maxDist);
        }

        public bool NavObstaclePassable()
        {
            // Requires an existing NavObstacle, since it is not null-checked here.
            return NavObstacle.IsPassable(ValidPositionDelta(), NavAreas);
        }

        /// <summary>
        /// Only ever enables the obstacle; when carving is off it yields nothing and leaves the
        /// obstacle as it is.
        /// </summary>
        public IEnumerator<NextUpdate> EnsureNavObstacleInProperState()
        {
            if (ShouldCarveNavMesh)
            {
                yield return Timing.Call(NavObstacleEnable(true));
            }
        }

        public IEnumerator<NextUpdate> NavObstacleEnable(bool enable)
        {
            if (NavObstacle == null) yield break;

            NavObstacle.SetEnabled(enable);
            float start = Timing.Now;

            // Waits frame by frame until passability flips: enabling waits while the spot is still
            // passable, disabling waits while it is still blocked. Once Timing.Now has advanced
            // more than 3 since the start, it logs and stops waiting.
            while (NavObstaclePassable() == enable)
            {
                if (Timing.Now - start > 3)
                {
                    Debug.LogError("Nav Obstacle for object " + Actor.name + " took more than 3 seconds to update state, the actor is placed off the navmesh");
                    break;
                }

                yield return NextUpdate.NextFrame;
            }
        }

        private void ClearNavObstacle()
        {
            NavObstacle?.Destroy();
        }

        private void OnActorMoved(ActorComponent actor, Vector3 oldPosition, Quaternion oldRotation)
        {
            if (ShouldCarveNavMesh)
            {
                // reset the state, because carving will not happen if the object is in the same position
                NavObstacle.SetEnabled(false);
                NavObstacle.SetEnabled(true);
            }
        }

        public bool Raycast(Vector3 from, Vector3 to, bool ignoreNavObstacles)
        {
            return INavMesh.Raycast(from, to, NavAreas, ignoreNavObstacles);
        }

        public void AddNavAreas(string[] extraNavAreas)
        {
            NavAreas |= INavMesh.GetNavAreas(extraNavAreas);
            // this is not optimal but path are rarely built and we must invalidate "CurrentPath"
            CurrentPath = CreatePathRequest();
        }

        public void RemoveNavAreas(string[] extraNavAreas)
        {
            NavAreas areas = INavMesh.GetNavAreas(extraNavAreas);
            // Clears the named bits, including any that the def itself grants, until ResetNavAreas
            // reloads them from the def.
            NavAreas &= ~areas;
            // this is not optimal but path are rarely built and we must invalidate "CurrentPath"
            CurrentPath = CreatePathRequest();
        }

        public void ResetNavAreas()
        {
            NavAreas = NavMeshDef.GetNavAreas(INavMesh);
            // this is not optimal but path are rarely built and we must invalidate "CurrentPath"
            CurrentPath = CreatePathRequest();
        }
    }
}
