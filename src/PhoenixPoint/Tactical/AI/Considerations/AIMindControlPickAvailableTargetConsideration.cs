/*
 * Chooses the mind-control target and scores it. It collects what the def's ability can target, at
 * the candidate position when one is set and otherwise from the actor's current state. It keeps
 * the blackboard enemies that are among those targets and weights each by the blackboard's enemy
 * weight, scaled by a willpower margin. The heaviest enemy is written onto the AI target, and its
 * weight, clamped to 0..1, is the score.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Base.AI;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using Base.AI.Defs;
using Base.Utils.PropertyAttributes;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AIMindControlPickAvailableTargetConsideration : AIConsideration
    {
        public AIMindControlPickAvailableTargetConsiderationDef Def => BaseDef as AIMindControlPickAvailableTargetConsiderationDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;

            // The def decides which ability is evaluated; without one the score is 0.
            TacticalAbility ability = Def.GetAbility(tacActor, tacTarget);
            if(ability == null)
            {
                return 0.0f;
            }

            IEnumerable<TacticalAbilityTarget> abilityTargets = null;
            if(tacTarget.IsPosValid)
            {
                abilityTargets = ability.GetTargetsAt(tacTarget.Pos);
            }
            else
            {
                abilityTargets = ability.GetTargets();
            }

            // Targets without an actor are dropped because only actors are matched against enemies
            // below.
            abilityTargets = abilityTargets.Where(t => t.Actor != null);

            // abilityTargets is a deferred Where query, so each enemy's Any check walks it again.
            var enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask), true)
                .Where(a => abilityTargets.Any(t => t.Actor == a));

            // Starting below zero lets an enemy whose weight ends up 0 still be chosen.
            float maxWeight = -1.0f;
            TacticalActorBase enemyWithMaxWeight = null;
            foreach (TacticalActorBase enemy in enemies)
            {
                float weight = AIUtil.GetEnemyWeight(tacActor.TacticalFaction.AIBlackboard, enemy);
                float timeModifier = 1.0f;

                // increase weight if the Willpoint difference is high enough
                if ((int)tacActor.CharacterStats.Willpower != 0)
                {
                    // Calculates the difference in relevant Willpoints between the MC user and the 
                    // target, e.g. 30MyWP - 20EnemyWP - 10EnemyBonus = 0 && 30Max = 0. We clamp to be sure.
                    timeModifier = Mathf.Clamp(
                        ((float)tacActor.CharacterStats.WillPoints - (float)((TacticalActor)enemy).CharacterStats.WillPoints - ((TacticalActor)enemy).TacticalActorDef.WillPointWorth) 
                        / tacActor.CharacterStats.Willpower, 0, 1.0f);
                }
                // When the actor's willpower is 0, the modifier stays 1 and no division happens.
                // Otherwise, with 30 will points, an enemy at 15 worth 5, and willpower 20, it is
                // (30-15-5)/20 = 0.5. The enemy cast assumes every enemy here is a TacticalActor.
                weight *= timeModifier;

                // The strict comparison keeps the first enemy among equal weights.
                if (weight > maxWeight)
                {
                    maxWeight = weight;
                    enemyWithMaxWeight = enemy;
                }
            }

            // If no enemy qualified, enemyWithMaxWeight is null. Since null-actor targets were
            // removed above, nothing matches and the score is 0.
            TacticalAbilityTarget closestTarget = abilityTargets.FirstOrDefault(t => t.Actor == enemyWithMaxWeight);
            if (closestTarget == null)
            {
                return 0.0f;
            }

            // The chosen enemy is handed on to later steps through the AI target.
            tacTarget.Actor = closestTarget.Actor;

            // The clamp keeps the score in 0..1 even when the blackboard weight exceeds 1.
            return Mathf.Clamp(maxWeight, 0.0f, 1.0f) ;
        }
    }

    [Base.Defs.DefTarget(typeof(AIMindControlPickAvailableTargetConsideration))]
    [CreateAssetMenu(fileName = "MindControlPickAvailableTarget_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/MindControlPickAvailableTarget_AIConsiderationDef")]
    [DontCreateDefaultDefInstance]
    public class AIMindControlPickAvailableTargetConsiderationDef : AIAbilityConsiderationDef
    {
        [EnumMask]
        public ActorType EnemyMask = ActorType.All;
    }
}
