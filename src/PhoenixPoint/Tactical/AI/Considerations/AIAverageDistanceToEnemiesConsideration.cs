/*
 * Scores a candidate position by how closely its distance to each enemy picked by the def's mask
 * matches DesiredDistance, and averages that over the enemies.
 */
using Base.AI;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AIAverageDistanceToEnemiesConsideration : AIConsideration
  {
    public new AIAverageDistanceToEnemiesConsiderationDef Def => this.BaseDef as AIAverageDistanceToEnemiesConsiderationDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacticalActor = actor as TacticalActor;
      TacAITarget tacTarget = (TacAITarget) target;
      int enemyCount = 0;
      float scoreSum = 0.0f;
      foreach (TacticalActorBase enemy in tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(tacticalActor.AIActor.GetEnemyMask(this.Def.EnemyMask)))
      {
        ++enemyCount;
        // An enemy scores 1 at exactly DesiredDistance and falls linearly to 0 once the gap
        // reaches DistanceMaxOffset; with the defaults 30 and 20, an enemy 40 away gives 1 - 10/20
        // = 0.5.
        float score = 1f - Mathf.Min(Mathf.Abs((tacTarget.Pos - enemy.Pos).magnitude - this.Def.DesiredDistance) / this.Def.DistanceMaxOffset, 1f);
        scoreSum += score;
      }
      // With no enemies the score is a full 1 instead of a division by zero.
      if (enemyCount == 0)
        return 1f;
      return scoreSum / (float) enemyCount;
    }
  }
}
