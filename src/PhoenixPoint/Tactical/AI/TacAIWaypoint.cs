/*
 * Marks a map point for AI pathing, and TacAIActor.BeforeEvaluation counts these waypoints when
 * sizing MaxPathLength. On entering play it snaps to the grid and sets itself onto the floor.
 */
using Base.Entities;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI
{
    [SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
    public class TacAIWaypoint : TacticalActorBase
    {
        public TacAIWaypointDef TacAIWaypointDef
        {
            get
            {
                return (TacAIWaypointDef)this.BaseDef;
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.matrix = Matrix4x4.identity;
            Gizmos.DrawIcon(this.Pos, "icon_waypoint", true);
        }

        /// <summary>
        /// Casts for the first floor from one unit above the snapped point. If no floor is found,
        /// the snapped height is kept.
        /// </summary>
        protected override void OnEnterPlay()
        {
            base.OnEnterPlay();
            Vector3 position = TacticalMap.SnapXZToGrid(base.transform.position);
            CastResult castResult = this.Map.CastFirstFloorAt(position + Vector3.up, UnityLayers.FloorAllMask, null);
            if (castResult.IsValid)
            {
                position.y = castResult.Point.y;
            }
            base.transform.position = position;
        }
    }
}
