/*
 * Scores a candidate position by the actor's travel distance to it, as a straight line or a path
 * length, normalized between the def's bounds.
 */
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.AI.Defs;
using Base.AI;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical;


namespace PhoenixPoint.Tactical.AI.Considerations
{
    [CreateAssetMenu(fileName = "TravelDistance_AIConsiderationDef", menuName = "Defs/AI/Considerations/TravelDistance_AIConsiderationDef")]
    [DefTarget(typeof(AITravelDistanceConsideration))]
    public class AITravelDistanceConsiderationDef : AIConsiderationDef
    {
        /// <summary>
        /// Line measures straight from the actor's current position; PathLength asks AIUtil for the
        /// path length to the candidate.
        /// </summary>
        public DistanceType DistanceType;
        
        /// <summary>
        /// Passed to the path length query; not used for straight-line distance.
        /// </summary>
        public float DestinationRadius;

        public float MinDistance;

        public float MaxDistance;

        /// <summary>
        /// MinDistance mode makes short trips score high; any other mode makes long trips score
        /// high.
        /// </summary>
        public TravelMode TravelMode;
    }

    public class AITravelDistanceConsideration : AIConsideration
    {
        public AITravelDistanceConsiderationDef Def
        {
            get
            {
                return (AITravelDistanceConsiderationDef)this.BaseDef;
            }
        }

        /// <summary>
        /// Maps the distance to [0,1] between MinDistance and MaxDistance, inverted for the
        /// MinDistance travel mode, so that shorter travel scores higher.
        /// Example: Min 0, Max 20, distance 5 gives 0.25 for MaxDistance and 0.75 for MinDistance.
        /// MinDistance must differ from MaxDistance, otherwise the result is NaN.
        /// </summary>
        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacticalActor = (TacticalActor)actor;
            TacAITarget tacAITarget = (TacAITarget)target;
            // If DistanceType is neither Line nor PathLength, the distance stays infinite and
            // clamps to MaxDistance. That scores 0 in MinDistance mode and 1 otherwise.
            float travelDistance = float.PositiveInfinity;
            if (Def.DistanceType == DistanceType.Line)
            {
                travelDistance = (tacticalActor.Pos - tacAITarget.Pos).magnitude;
            }
            else if (Def.DistanceType == DistanceType.PathLength)
            {
                travelDistance = (float)AIUtil.GetPathLength(tacticalActor, tacticalActor.Pos, tacAITarget.Pos, false, Def.DestinationRadius, null);
            }
            float clampedDistance = Mathf.Clamp(travelDistance, Def.MinDistance, Def.MaxDistance);
            if (Def.TravelMode == TravelMode.MinDistance)
            {
                return 1f - (clampedDistance - Def.MinDistance) / (Def.MaxDistance - Def.MinDistance);
            }
            return (clampedDistance - Def.MinDistance) / (Def.MaxDistance - Def.MinDistance);
        }
    }
}
