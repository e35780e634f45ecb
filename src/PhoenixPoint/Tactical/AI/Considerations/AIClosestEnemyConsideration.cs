/*
 * Finds the enemy that scores best for closeness to the candidate position, measured either as a
 * straight line or as path length, and returns that score in the range 0 to 1. The winning enemy
 * can be written back into the target as its Actor, so later steps act on it. When no enemy scores
 * above 0, the def's NoEnemiesValue is returned instead.
 */
using Base.AI;
using Base.Defs;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AIClosestEnemyConsideration : AIConsideration
  {
    private new AIClosestEnemyConsiderationDef Def => (AIClosestEnemyConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacticalActor = (TacticalActor) actor;
      TacAITarget tacAitarget = (TacAITarget) target;
      float bestScore = 0.0f;
      TacticalActorBase bestEnemy = (TacticalActorBase) null;
      foreach (TacticalActorBase enemy in tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(tacticalActor.AIActor.GetEnemyMask(this.Def.EnemyMask)))
      {
        float distance = 0.0f;
        // Any other DistanceType leaves the distance at 0, which clamps to MinDistance and scores
        // 1.
        if (this.Def.DistanceType == DistanceType.Line)
        {
          distance = (tacAitarget.Pos - enemy.Pos).magnitude;
        }
        else if (this.Def.DistanceType == DistanceType.PathLength)
        {
          float actorRadius = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(0.0f, tacticalActor);
          float enemyRadius = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(0.0f, enemy);
          // The value passed to the path-length query is the two nav-agent radii, each from
          // ExtendRangeWithNavAgentRadius(0, actor), plus DestinationRadius.
          float maxLength = actorRadius + enemyRadius + this.Def.DestinationRadius;
          distance = AIUtil.GetPathLength(tacticalActor, tacAitarget.Pos, enemy.Pos, true, maxLength);
        }
        float clampedDistance = Base.Global.Clamp(distance, this.Def.MinDistance, this.Def.MaxDistance);
        // Maps MinDistance to 1 and MaxDistance to 0 in a straight line; for example, Min 2, Max
        // 12 and a distance of 7 give 1 - 5/10 = 0.5.
        float score = 1f - (clampedDistance - this.Def.MinDistance) / (this.Def.MaxDistance - this.Def.MinDistance);
        if (this.Def.ConsiderEnemyWeight)
          score *= AIUtil.GetEnemyWeight(tacticalActor.TacticalFaction.AIBlackboard, enemy);
        // Only a strictly higher score wins, so ties keep the earlier enemy, and enemies scoring 0
        // are never picked.
        if (score > bestScore)
        {
          bestScore = score;
          bestEnemy = enemy;
        }
      }
      if ((Object) bestEnemy == (Object) null)
        return this.Def.NoEnemiesValue;
      // This changes the shared target object, so the chosen enemy is visible to whatever reads
      // the target next.
      if (this.Def.SetEnemyAsTarget)
        tacAitarget.Actor = bestEnemy;
      float result = Mathf.Clamp(bestScore, 0.0f, 1f);
      // A best score within 0.01 of zero is raised to 0.1.
      if (Utl.Equals(result, 0.0f, 0.01f))
        result = 0.1f;
      return result;
    }
  }
}
