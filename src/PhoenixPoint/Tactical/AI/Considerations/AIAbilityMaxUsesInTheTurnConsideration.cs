/*
 * Limits how often the AI picks an ability in one turn. The ability is resolved through the shared
 * def, and its UsesThisTurn count is compared with UsesLimit.
 */
using Base.AI;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [DefTarget(typeof (AIAbilityMaxUsesInTheTurnConsideration))]
  [DontCreateDefaultDefInstance]
  [CreateAssetMenu(fileName = "AbilityMaxUsesInTheTurn_AIConsiderationDef", menuName = "Defs/AI/Considerations/AbilityMaxUsesInTheTurn_AIConsiderationDef")]
  public class AIAbilityMaxUsesInTheTurnConsiderationDef : AIAbilityConsiderationDef
  {
    public int UsesLimit;
  }

  public class AIAbilityMaxUsesInTheTurnConsideration : AIConsideration
  {
    public AIAbilityMaxUsesInTheTurnConsiderationDef AIAbilityMaxUsesInTheTurnConsiderationDef => this.BaseDef as AIAbilityMaxUsesInTheTurnConsiderationDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActorBase tacticalActor = (TacticalActorBase) actor;
      TacAITarget aiTarget = target as TacAITarget;
      TacticalAbility ability = this.AIAbilityMaxUsesInTheTurnConsiderationDef.GetAbility(tacticalActor, aiTarget);
      // Only a count strictly above the limit scores 0. With UsesLimit 2, two uses still score 1
      // and three score 0. A missing ability scores 1.
      return ability != null && ability.UsesThisTurn > this.AIAbilityMaxUsesInTheTurnConsiderationDef.UsesLimit ? 0f : 1f;
    }
  }
}
