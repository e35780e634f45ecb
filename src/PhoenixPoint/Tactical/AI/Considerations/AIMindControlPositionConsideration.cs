/*
 * Scores a candidate position for mind control. The position must be reachable while still leaving
 * room to use the ability. Enemies qualify if they carry the ability's target tags, are not
 * already mind-controlled, and have a visible line from the position. Among those within range,
 * the one whose health maps highest into the def's MinHealth..MaxHealth band is written onto the
 * AI target, and its 0..1 band value is the score. Positions out of reach score 0.
 */
using System.Linq;
using UnityEngine;
using Base.AI;
using Base.Defs;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using Base.AI.Defs;
using Base.Utils.PropertyAttributes;
using Base;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AIMindControlPositionConsideration : AIConsideration
    {
        public AIMindControlPositionConsiderationDef Def => (AIMindControlPositionConsiderationDef)BaseDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            var tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;

            MindControlAbility mindControlAbility = tacActor.GetAbility<MindControlAbility>();
            // This is how far the actor can move and still act with the ability this turn. Path
            // length is compared against it with a 0.01 tolerance.
            float maxMoveWithMCRuange = tacActor.GetMaxMoveAndActRange(mindControlAbility, null);

            if (tacTarget.PathLength.LesserThanOrEqualTo(maxMoveWithMCRuange, 0.01f))
            {
                float weight = 0.0f;

                // Line of sight is checked from the candidate position, not from where the actor
                // stands.
                var enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask), true)
                    .Where(ac => ac.HasGameTags(mindControlAbility.OriginTargetData.TargetTags, false) && 
                        ac.Status.GetStatus<MindControlStatus>() == null &&
                        TacticalFactionVision.CheckVisibleLineBetweenActors(tacActor, tacTarget.Pos, ac, false)).ToList();

                // Candidates are visited in shuffled order and replaced only on a strictly higher
                // weight, so among equal-health enemies the pick can differ between evaluations.
                foreach (TacticalActorBase enemy in enemies.Shuffle())
                {
                    float dist = (tacTarget.Pos - enemy.Pos).magnitude;
                    // The ability range is widened by the enemy's nav agent radius before being
                    // compared with the centre-to-centre distance.
                    float megaControlRange = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(mindControlAbility.OriginTargetData.Range, enemy);
                    if (dist <= megaControlRange)
                    {
                        // With MinHealth 10 and MaxHealth 100, health 55 gives (55-10)/90 = 0.5.
                        // Health at or below 10 gives 0, which never beats the starting weight, so
                        // such enemies are never chosen. MaxHealth must exceed MinHealth.
                        float eweight = (Mathf.Clamp(enemy.Health, Def.MinHealth, Def.MaxHealth) - Def.MinHealth) / (Def.MaxHealth - Def.MinHealth);

                        if (eweight > weight)
                        {
                            weight = eweight;
                            tacTarget.Actor = enemy;
                        }
                    }
                }

                // If no enemy scored above 0, the AI target's Actor is left unchanged and the
                // score is 0.
                return weight;
            }
            else
            {
                return 0;
            }
        }
    }

    [Base.Defs.DefTarget(typeof(AIMindControlPositionConsideration))]
    [CreateAssetMenu(fileName = "MindControlPosition_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/MindControlPosition_AIConsiderationDef")]
    public class AIMindControlPositionConsiderationDef : AIConsiderationDef
    {
        [EnumMask]
        public ActorType EnemyMask = ActorType.Civilian | ActorType.Combatant;

        /// <summary>
        /// Health at or below MinHealth maps to 0, and at or above MaxHealth maps to 1.
        /// </summary>
        public float MinHealth = 10;
        public float MaxHealth = 100;
    }
}
