/*
 * Scores a candidate position for healing. It takes the actor's first heal ability and asks which
 * targets it could reach from that position. It keeps the target missing the most health and
 * writes that actor onto the AI target for later steps. The score is that target's missing health
 * as a fraction of its maximum, and it is 0 when the actor has no heal ability or nobody in reach
 * is hurt.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AIHealPositionConsideration : Base.AI.AIConsideration
    {
        public AIHealPositionConsiderationDef Def => (AIHealPositionConsiderationDef)BaseDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActor tacActor = (TacticalActor)actor;
            TacAITarget tacTarget = (TacAITarget)target;

            HealAbility healAbility = tacActor.GetAbilities<HealAbility>().FirstOrDefault();
            if (healAbility == null)
            {
                return 0;
            }

            // Targets are gathered at the candidate position, not where the actor stands now, so
            // each position is judged by who it puts in reach.
            IEnumerable<TacticalAbilityTarget> healTargets = healAbility.GetTargetsAt(tacTarget.Pos);

            TacticalAbilityTarget bestTarget = null;
            float missingHp = 0.0f;
            foreach (var healTarget in healTargets)
            {
                float hp = healTarget.Actor.Health.Value;
                float missing = healTarget.Actor.Health.Max - hp;
                // The strict comparison means ties keep the first target found, and targets at
                // full health (0 missing) are never chosen.
                if (missing > missingHp)
                {
                    bestTarget = healTarget;
                    missingHp = missing;
                }
            }

            // missingHp only rises above 0 when a target was picked, so bestTarget is never null
            // inside this branch.
            if (missingHp > 0.0f)
            {
                tacTarget.Actor = bestTarget.Actor;
                // Selection uses absolute missing HP but the score is a fraction of the chosen
                // target's own max. A target missing 30 of 120 (score 0.25) is therefore chosen
                // over one missing 20 of 40.
                return missingHp / (float)tacTarget.Actor.Health.Max;
            }
            else
            {
                return 0;
            }
        }
    }

    [Base.Defs.DefTarget(typeof(AIHealPositionConsideration))]
    [CreateAssetMenu(fileName = "HealPosition_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/HealPosition_AIConsiderationDef")]
    public class AIHealPositionConsiderationDef : AIConsiderationDef
    {
    }
}
