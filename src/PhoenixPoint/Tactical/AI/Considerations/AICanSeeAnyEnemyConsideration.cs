/*
 * Returns the def's CanSeeScore if any enemy in the mask has a visible line to the candidate
 * position, and CantSeeScore otherwise.
 */
using Base.AI;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Linq;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AICanSeeAnyEnemyConsideration : AIConsideration
  {
    public new AICanSeeAnyEnemyConsiderationDef Def => (AICanSeeAnyEnemyConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacActor = (TacticalActor) actor;
      TacAITarget tacTarget = (TacAITarget) target;
      // The def's mask goes straight to the blackboard without passing through GetEnemyMask, and
      // Any stops at the first visible enemy.
      return !tacActor.TacticalFaction.AIBlackboard.GetEnemies(this.Def.EnemyMask).Where<TacticalActorBase>((Func<TacticalActorBase, bool>) (a => TacticalFactionVision.CheckVisibleLineBetweenActors(tacActor, tacTarget.Pos, a, true))).Any<TacticalActorBase>() ? this.Def.CantSeeScore : this.Def.CanSeeScore;
    }
  }
}
