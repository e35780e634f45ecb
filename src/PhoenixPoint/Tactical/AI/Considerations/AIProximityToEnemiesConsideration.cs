/*
 * Scores a candidate position by how close enemies matching the def's mask are to it. Each enemy
 * within MaxRange adds 1 minus its distance over MaxRange, and the sum is averaged over those
 * in-range enemies only.
 */
using UnityEngine;
using Base.AI;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using Base.AI.Defs;
using Base.Utils.PropertyAttributes;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AIProximityToEnemiesConsideration : AIConsideration
    {
        public AIProximityToEnemiesConsiderationDef Def => BaseDef as AIProximityToEnemiesConsiderationDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;

            var enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask), true);

            float sum = 0.0f;
            float distance = 0.0f;
            float count = 0.0f;

            foreach (TacticalActorBase enemy in enemies)
            {
                distance = (enemy.Pos - tacTarget.Pos).magnitude;
                if (distance <= Def.MaxRange)
                {
                    // With MaxRange 6, enemies at distances 0 and 3 add 1 and 0.5, for an average
                    // of 0.75. An enemy exactly at MaxRange adds 0 but still counts, which lowers
                    // the average.
                    sum += 1.0f - (distance / Def.MaxRange);
                    ++count;
                }
            }

            // Because this is an average, the number of enemies in range does not raise the score
            // by itself. With no enemy in range the score is 0.
            return count == 0 ? 0 : (sum / count);
        }
    }

    [Base.Defs.DefTarget(typeof(AIProximityToEnemiesConsideration))]
    [CreateAssetMenu(fileName = "ProximityToEnemies_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/ProximityToEnemies_AIConsiderationDef")]
    [DontCreateDefaultDefInstance]
    public class AIProximityToEnemiesConsiderationDef : AIConsiderationDef
    {
        [EnumMask]
        public ActorType EnemyMask = ActorType.All;
        /// <summary>
        /// MaxRange must be positive; it is in the same world units as actor positions.
        /// </summary>
        public float MaxRange = 6;
    }
}
