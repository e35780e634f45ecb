/*
 * Scores a candidate position by counting the enemies matching the def's mask within MaxRange of
 * it, up to MaxEnemies, and dividing by MaxEnemies. For example, 3 enemies in range with
 * MaxEnemies 5 gives 0.6.
 */
using UnityEngine;
using Base.AI;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using Base.AI.Defs;
using Base.Utils.PropertyAttributes;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AINumberOfEnemiesInRangeConsideration : AIConsideration
    {
        /// <summary>
        /// The as-cast gives null for a def of another type, which then fails at the first use of
        /// Def.
        /// </summary>
        public AINumberOfEnemiesInRangeConsiderationDef Def => BaseDef as AINumberOfEnemiesInRangeConsiderationDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;

            var enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask), true);

            int count = 0;
            foreach (TacticalActorBase enemy in enemies)
            {
                float distance = (enemy.Pos - tacTarget.Pos).magnitude;
                if (distance <= Def.MaxRange)
                {
                    ++count;
                }

                // Counting stops at the cap so the score never exceeds 1; the check runs after
                // every enemy, including ones out of range.
                if(count == Def.MaxEnemies)
                {
                    break;
                }
            }

            // MaxEnemies must be positive for this ratio to be meaningful.
            return (float)count / Def.MaxEnemies;
        }
    }

    [Base.Defs.DefTarget(typeof(AINumberOfEnemiesInRangeConsideration))]
    [CreateAssetMenu(fileName = "NumberOfEnemiesInRange_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/NumberOfEnemiesInRange_AIConsiderationDef")]
    [DontCreateDefaultDefInstance]
    public class AINumberOfEnemiesInRangeConsiderationDef : AIConsiderationDef
    {
        [EnumMask]
        public ActorType EnemyMask = ActorType.All;
        public int MaxEnemies = 5;
        public float MaxRange = 6;
    }
}
