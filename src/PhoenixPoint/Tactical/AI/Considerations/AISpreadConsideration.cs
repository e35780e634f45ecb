/*
 * Scores how far the target position is from the actor's nearest living ally, rising linearly to 1
 * at MinOptimalRange. With no allies, the def's NoFriendsValue is returned.
 */
using Base.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [Base.Defs.DefTarget(typeof(AISpreadConsideration))]
    [CreateAssetMenu(fileName = "Spread_AIConsiderationDef", menuName = "Defs/AI/Considerations/Spread_AIConsiderationDef")]
    public class AISpreadConsiderationDef : Base.AI.Defs.AIConsiderationDef
    {
        [Tooltip("If the distance from the actor to his allies is bigger than the min optimal range - the consideration always returns 1.0")]
        public float MinOptimalRange = 3f;

        public float NoFriendsValue = 1;
    }

    public class AISpreadConsideration : Base.AI.AIConsideration
    {
        public new AISpreadConsiderationDef Def => (AISpreadConsiderationDef) BaseDef;

        public override float Evaluate(Base.AI.IAIActor actor, Base.AI.IAITarget target, object context)
        {
            var tacticalActor = (TacticalActor) actor;
            var tacticalTarget = (TacAITarget) target;

            var minDistanceSqr = float.PositiveInfinity;
            TacticalActor bestAlly = null;
            // The closest ally is kept by squared distance, so the square root is taken only once,
            // for the winner.
            foreach (var ally in tacticalActor.TacticalFaction.GetAllAliveFriendlyActors<TacticalActor>(tacticalActor))
            {
                var distSqr = (ally.Pos - tacticalTarget.Pos).sqrMagnitude;
                if (distSqr < minDistanceSqr)
                {
                    bestAlly = ally;
                    minDistanceSqr = distSqr;
                }
            }

            if (bestAlly == null)
            {
                return Def.NoFriendsValue;
            }

            // From here on the variable holds the plain distance.
            minDistanceSqr = Mathf.Sqrt(minDistanceSqr);

            // Example: nearest ally 1.5 away with a range of 3 gives 0.5; an ally 4 away clamps to
            // 3 and gives 1.
            return Base.Global.ClampHigh(minDistanceSqr, Def.MinOptimalRange) / Def.MinOptimalRange;
        }
    }
}
