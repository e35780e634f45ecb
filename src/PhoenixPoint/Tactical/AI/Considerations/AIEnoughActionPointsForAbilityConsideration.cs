/*
 * Returns 1 when the ability the def resolves exists, current action points cover its cost, and
 * the target's path length fits the actor's move-and-act range for it; otherwise 0.
 */
using Base.AI;
using Base.Defs;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AIEnoughActionPointsForAbilityConsideration : AIConsideration
  {
    public new AIEnoughActionPointsForAbilityConsiderationDef ConsiderationDef => this.BaseDef as AIEnoughActionPointsForAbilityConsiderationDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacActor = actor as TacticalActor;
      TacAITarget tacTarget = target as TacAITarget;
      TacticalAbility ability = this.ConsiderationDef.GetAbility(tacActor, tacTarget);
      // A null ability and too few action points both give 0 before the range is checked.
      if (ability == null || (double) tacActor.CharacterStats.ActionPoints < (double) ability.ActionPointCost)
        return 0.0f;
      // The 0.01 tolerance accepts a path length equal to the range give or take rounding.
      return Utl.LesserThanOrEqualTo(tacTarget.PathLength, tacActor.GetMaxMoveAndActRange(ability), 0.01f) ? 1f : 0.0f;
    }
  }
}
