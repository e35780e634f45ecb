/*
 * Returns 1 if any enemy in the mask is within MaxRange of the actor, and 0 otherwise.
 */
using Base.AI;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using System;
using System.Linq;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AIHasEnemiesInRangeConsideration : AIConsideration
  {
    public new AIHasEnemiesInRangeConsiderationDef Def => this.BaseDef as AIHasEnemiesInRangeConsiderationDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacActor = (TacticalActor) actor;
      // Range is measured from the actor's current position, not from the candidate target, as a
      // full 3D distance; an enemy exactly at MaxRange counts as in range.
      return !tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(this.Def.EnemyMask)).Where<TacticalActorBase>((Func<TacticalActorBase, bool>) (enemy => (enemy.Pos - tacActor.Pos).magnitude <= this.Def.MaxRange)).Any<TacticalActorBase>() ? 0.0f : 1f;
    }
  }
}
