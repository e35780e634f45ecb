/*
 * Scores a candidate position by the share of known enemies visible from it. For each enemy
 * matching the def's mask, a ray goes from the actor's eye point at that position to each of the
 * enemy's aim points. The enemy counts as seen once any ray is unobstructed. The def can invert
 * the share to favour positions hidden from enemies.
 */
using System.Linq;
using UnityEngine;
using Base.AI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using Base.Levels;
using Base.Defs;
using Base.AI.Defs;
using Base.Utils.PropertyAttributes;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AILineOfSightToEnemiesConsideration : AIConsideration
    {
        /// <summary>
        /// One static cast is shared by every instance and reused for each ray; Evaluate overwrites
        /// its line before every Cast. It tests blocking geometry and mist, and a single result is
        /// enough to report the line as obstructed.
        /// </summary>
        private static readonly PhysicsCast _cacheCast = new PhysicsCast()
        {
            LayerMask = Common.Utils.UnityLayers.BlockingAll | Common.Utils.UnityLayers.Mist,
            SingleResult = true,
        };

        public AILineOfSightToEnemiesConsiderationDef Def => (AILineOfSightToEnemiesConsiderationDef)BaseDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;

            int losCount = 0;
            int aimPointsSee = 0;

            var enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask), true);

            // With no enemies the score is 1, and Reverse is not applied to this case.
            if(!enemies.Any())
            {
                return 1.0f;
            }

            // Rays start from the vision point the actor would have at the candidate position, not
            // from its current location.
            Vector3 actorPos = tacActor.TacticalPerceptionBase.GetVisionPointAt(tacTarget.Pos);
            foreach(var enemy in enemies)
            {
                losCount++;

                var aimPoints = enemy.GetAimPoints().Select(aimPoint => aimPoint.position);
                foreach (Vector3 aimPoint in aimPoints)
                {
                    _cacheCast.SetLine(actorPos, aimPoint);
                    // A cast that hits nothing means this aim point is visible. The break makes
                    // each enemy count at most once, however many aim points are clear.
                    if (!_cacheCast.Cast())
                    {
                        aimPointsSee++;
                        break;
                    }
                }
            }

            if (losCount == 0)
            {
                return 0;
            }
            else
            {
                // For example, 2 of 4 enemies visible gives 0.5, which stays 0.5 when reversed; 1
                // of 4 gives 0.25, or 0.75 reversed.
                float result = ((float)aimPointsSee) / losCount;
                return Def.Reverse ? 1.0f - result : result;
            }
        }
    }

    [Base.Defs.DefTarget(typeof(AILineOfSightToEnemiesConsideration))]
    [CreateAssetMenu(fileName = "LineOfSightToEnemies_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/LineOfSightToEnemies_AIConsiderationDef")]
    public class AILineOfSightToEnemiesConsiderationDef : AIConsiderationDef
    {
        /// <summary>
        /// Selects which actor types count as enemies for this check.
        /// </summary>
        [EnumMask]
        public ActorType EnemyMask = ActorType.All;
        public bool Reverse = false;
    }
}
