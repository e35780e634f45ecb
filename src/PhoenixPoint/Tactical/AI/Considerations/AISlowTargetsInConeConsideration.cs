/*
 * Scores a target position by how many slow enemies fall into the best view cone from it. For each
 * grid direction, GetEnemiesInCone yields the enemies within half of FieldOfView of that direction
 * on the horizontal plane. Each of those enemies adds a score that grows as its speed falls. The
 * best direction writes its averaged enemy direction and the cone half-angle into the target. The
 * best total divided by NumberOfTartgetsToConsider, capped at 1, is returned.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [Base.Defs.DefTarget(typeof(AISlowTargetsInConeConsideration))]
    [CreateAssetMenu(fileName = "AISlowTargetsInConeConsiderationDef",
        menuName = "Defs/AI/Considerations/AISlowTargetsInConeConsiderationDef")]
    public class AISlowTargetsInConeConsiderationDef : Base.AI.Defs.AIConsiderationDef
    {
        [Base.Utils.PropertyAttributes.EnumMask]
        public ActorType EnemyMask = ActorType.Combatant;

        public float FieldOfView = 60f;

        public int NumberOfTartgetsToConsider = 5;
    }

    public class AISlowTargetsInConeConsideration : Base.AI.AIConsideration
    {
        public new AISlowTargetsInConeConsiderationDef Def => (AISlowTargetsInConeConsiderationDef) BaseDef;

        public override float Evaluate(Base.AI.IAIActor actor, Base.AI.IAITarget target, object context)
        {
            var tacticalActor = (TacticalActor) actor;
            var tacticalTarget = (TacAITarget) target;

            var predictedActorPosition = tacticalTarget.Pos;
            var enemies = tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(tacticalActor.AIActor.GetEnemyMask(Def.EnemyMask)).ToList();

            if (enemies.Count == 0)
            {
                return 0f;
            }

            var highestTargetsScore = 0f;

            foreach (var viewDirection in TacticalMap.AllGridDirections)
            {
                var viewDirectionScore = Vector3.zero;
                var targetsScore = 0f;

                foreach (var enemy in GetEnemiesInCone(predictedActorPosition, viewDirection, enemies))
                {
                    var tacticalEnemy = enemy as TacticalActor;
                    // Enemies that are not TacticalActor keep speed 0 and so count as fully slow.
                    var enemySpeedStat = 0;
                    if (tacticalEnemy != null)
                    {
                        enemySpeedStat = tacticalEnemy.CharacterStats.Speed.IntValue;
                    }

                    // Speed 0 gives 1, speed 10 gives 0.5, and speed 20 or more gives 0; the outer
                    // Min keeps the result at or below 1.
                    var speedNormalized = Mathf.Min(1f - Mathf.Min(enemySpeedStat / 20f, 1f), 1f);
                    var toActorDir = enemy.Pos - tacticalTarget.Pos;
                    viewDirectionScore += toActorDir.normalized;
                    targetsScore += speedNormalized;
                }

                // The strict comparison keeps the first direction on ties. When every cone scores
                // 0, nothing is written to the target.
                if (highestTargetsScore < targetsScore)
                {
                    highestTargetsScore = targetsScore;
                    // The stored direction is the average of the vectors toward the enemies in the
                    // cone, not the grid direction.
                    tacticalTarget.Direction = viewDirectionScore.normalized;
                    tacticalTarget.AngleInRadians = Def.FieldOfView / 2 * Mathf.Deg2Rad;
                }
            }

            // Example: three enemies at speed 10 in one cone with the default 5 give 1.5 / 5 =
            // 0.3.
            return Mathf.Min(highestTargetsScore / Def.NumberOfTartgetsToConsider, 1);
        }

        private IEnumerable<TacticalActorBase> GetEnemiesInCone(Vector3 actorPos, Vector3 actorDir, IEnumerable<TacticalActorBase> enemies)
        {
            foreach (var enemy in enemies)
            {
                var posToEnemy = enemy.Pos - actorPos;
                // Flattening the offset makes the cone test ignore height differences.
                posToEnemy.y = 0;

                if (Utl.LesserThanOrEqualTo(Vector3.Angle(actorDir, posToEnemy), Def.FieldOfView / 2))
                {
                    yield return enemy;
                }
            }
        }
    }
}
