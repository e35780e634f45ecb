/*
 * Decides whether an ability can be used on some enemy and, if so, hands that enemy to the AI
 * target. The ability comes from the def. Its targets are taken at the target's position when that
 * position is valid, or from anywhere otherwise, and targets with no actor are dropped. The
 * remaining targets are matched against the blackboard's enemies under the def's mask. The matched
 * enemy with the highest weight is written into the target's Actor and the result is 1. If there
 * is no ability or no match, the result is 0.
 */
using System.Linq;
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AIAbilityPickAvailableTargetConsideration : AIConsideration
    {
        public new AIAbilityPickAvailableTargetConsiderationDef Def { get { return BaseDef as AIAbilityPickAvailableTargetConsiderationDef; } }

        public override float Evaluate(Base.AI.IAIActor actor, Base.AI.IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;
            // The def resolves which ability instance to test for this actor and target; without
            // one there is nothing to pick.
            TacticalAbility ability = Def.GetAbility(tacActor, tacTarget);
            if (ability == null)
                return 0f;

            System.Collections.Generic.IEnumerable<TacticalAbilityTarget> abilityTargets = null;
            // A valid position limits the targets to those reachable from that spot, instead of
            // every target the ability has.
            if (tacTarget.IsPosValid)
                abilityTargets = ability.GetTargetsAt(tacTarget.Pos);
            else
                abilityTargets = ability.GetTargets();

            // Remove targets without actors
            abilityTargets = abilityTargets.Where(t => t.Actor != null);

            System.Collections.Generic.IEnumerable<TacticalActorBase> enemies = tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(Def.EnemyMask), true);
            // Where is deferred, so the actor filter on abilityTargets runs again for each enemy
            // tested here.
            enemies = enemies.Where(a=> abilityTargets.Any(t => t.Actor == a));

            // Starting at -1 lets an enemy with weight 0 win. If every weight is -1 or lower, the
            // result stays null, and the lookup below then finds nothing because targets with a
            // null actor were removed.
            float maxWeight = -1f;
            TacticalActorBase enemyWithMaxWeight = null;

            foreach (TacticalActorBase enemy in enemies)
            { 
                float weight = AIUtil.GetEnemyWeight(tacActor.TacticalFaction.AIBlackboard, enemy);

                // The comparison is strict, so on equal weights the first enemy in blackboard
                // order is kept.
                if (weight > maxWeight)
                {
                    maxWeight = weight;
                    enemyWithMaxWeight = enemy;
                }
            }

            TacticalAbilityTarget pickedTarget = abilityTargets.FirstOrDefault(t=>t.Actor == enemyWithMaxWeight);
            if (pickedTarget == null)
                return 0f;

            // Side effect that callers read: the chosen enemy becomes the AI target's actor.
            tacTarget.Actor = pickedTarget.Actor;

            return 1f;            
        }
    }
}
