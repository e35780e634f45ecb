/*
 * Decides whether and where to deploy the actor's shield. For every grid direction without cover,
 * it counts the enemies inside the shield's protection cone. The score is the best count divided
 * by all enemies in the mask, and the facing for that count is written into the target's
 * Direction. When that score is not above zero and DeployAlways is set, the score becomes 1 and a
 * facing is chosen by fallbacks. The first fallback faces along a path toward the nearest enemy.
 * Failing that, it compares the open directions by enemies in their cones or by angle to average
 * enemy offsets.
 */
using Base.AI;
using Base.Defs;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AIDeployShieldConsideration : AIConsideration
  {
    public new AIDeployShieldConsiderationDef Def => (AIDeployShieldConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacActor = (TacticalActor) actor;
      TacAITarget dir = (TacAITarget) target;
      // Scores 0 if a shield is already deployed or the ability isn't enabled; only an unselected
      // equipment state is ignored.
      if (tacActor.Status.GetStatus<ShieldDeployedStatus>() != null || !tacActor.GetAbilityFiltered<DeployShieldAbility>().IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreEquipmentNotSelected))
        return 0.0f;
      List<TacticalActor> enemies = Enumerable.ToList<TacticalActor>(Enumerable.OfType<TacticalActor>((IEnumerable) tacActor.TacticalFaction.AIBlackboard.GetEnemies(tacActor.AIActor.GetEnemyMask(this.Def.EnemyMask))));
      if (enemies.Count == 0)
        return 0.0f;
      List<Vector3> directions = new List<Vector3>();
      // Collects the cover-adjusted directions that are open, with duplicates merged by the
      // comparer, for use by the fallback passes.
      HashSet<Vector3> openDirections = new HashSet<Vector3>((IEqualityComparer<Vector3>) Vector3EqualityComparer.Default);
      // Starts at -1 so the first open direction becomes the best even when its cone holds no
      // enemies.
      int bestCount = -1;
      foreach (Vector3 gridDirection in TacticalMap.AllGridDirections)
      {
        Vector3 coverDirection = tacActor.TacticalPerception.GetCoverDirection(tacActor.Pos, gridDirection);
        // A direction is used only when the map reports no cover there at the actor's perception
        // height.
        if (tacActor.Map.GetCoverInfoInDirection(tacActor.Pos, coverDirection, tacActor.TacticalPerception.Height).CoverType == CoverType.None)
        {
          openDirections.Add(coverDirection);
          directions.Clear();
          int count = 0;
          // The cone is tested around the grid direction, while the cover-adjusted direction is
          // what goes into openDirections.
          foreach (TacticalActor enemyInFov in this.GetEnemiesInShieldProtectionFOV(tacActor.Pos, gridDirection, (IEnumerable<TacticalActor>) enemies))
          {
            Vector3 enemyOffset = enemyInFov.Pos - tacActor.Pos;
            // Height is dropped so the facing is chosen in the horizontal plane only.
            enemyOffset.y = 0.0f;
            directions.Add(enemyOffset);
            ++count;
          }
          // Strict comparison keeps the earliest direction on ties.
          if (bestCount < count)
          {
            bestCount = count;
            dir.Direction = this.GetAverageDirection((ICollection<Vector3>) directions).normalized;
          }
        }
      }
      // For example, 2 of 5 enemies in the best cone gives 0.4; with no open direction bestCount
      // stays -1 and the score comes out negative.
      float score = (float) bestCount / (float) enemies.Count;
      // The epsilon test catches both the zero case and that negative case.
      if (score < float.Epsilon && this.Def.DeployAlways)
      {
        score = 1f;
        TacticalActor closestEnemy = (TacticalActor) null;
        float closestSqrDistance = float.PositiveInfinity;
        // Comparing squared distances is enough to find the nearest enemy without square roots.
        foreach (TacticalActor candidate in enemies)
        {
          float sqrMagnitude = (candidate.Pos - tacActor.Pos).sqrMagnitude;
          if (sqrMagnitude < closestSqrDistance)
          {
            closestSqrDistance = sqrMagnitude;
            closestEnemy = candidate;
          }
        }
        bool facingFound = true;
        if ((UnityEngine.Object) closestEnemy != (UnityEngine.Object) null)
        {
          TacticalPathRequest aiPathRequest = tacActor.TacticalLevel.GetAiPathRequest(tacActor, tacActor.AIActor.MaxPathLength);
          aiPathRequest.Src = tacActor.Pos;
          aiPathRequest.Dst = closestEnemy.Pos;
          aiPathRequest.DestinationRadius = 2f;
          aiPathRequest.Calculate();
          if (aiPathRequest.Status == PathStatus.Complete)
          {
            // Faces from the actor toward the point PointAtDistance(0.25f) gives on the computed
            // path, so the facing follows the route rather than the straight line to the enemy.
            dir.Direction = (aiPathRequest.PointAtDistance(0.25f) - tacActor.Pos).normalized;
          }
          else
            facingFound = false;
        }
        else
          facingFound = false;
        // If no path facing was found, the open directions are scanned again, this time with cones
        // centred on the cover-adjusted directions.
        if (!facingFound)
        {
          bestCount = -1;
          float bestAngle = float.PositiveInfinity;
          Vector3 bestDirection = Utl.Vector3NaN;
          foreach (Vector3 openDirection in openDirections)
          {
            List<Vector3> enemyDirections = Enumerable.ToList<Vector3>(Enumerable.Select<TacticalActor, Vector3>(this.GetEnemiesInShieldProtectionFOV(tacActor.Pos, openDirection, (IEnumerable<TacticalActor>) enemies), (Func<TacticalActor, Vector3>) (enemy =>
            {
              Vector3 offset = enemy.Pos - tacActor.Pos;
              offset.y = 0.0f;
              return offset;
            })));
            int enemyCount = enemyDirections.Count;
            // The direction whose cone holds the most enemies takes the facing; the first
            // direction always does, because bestCount starts at -1 again.
            if (bestCount < enemyCount)
            {
              bestCount = enemyCount;
              dir.Direction = openDirection;
            }
            else if (enemyDirections.Count > 0)
            {
              float angle = Vector3.Angle(openDirection, this.GetAverageDirection((ICollection<Vector3>) enemyDirections));
              if (angle < bestAngle)
              {
                bestAngle = angle;
                bestDirection = openDirection;
              }
            }
          }
          // Reached when no open direction had an enemy in its cone; with no open directions at
          // all, bestCount stays -1 and Direction is left unchanged.
          if (bestCount == 0)
          {
            if (!Utl.IsNaN(bestDirection))
            {
              dir.Direction = bestDirection;
            }
            else
            {
              // Averages the offsets to every enemy, not only those inside a cone, then picks the
              // open direction with the smallest angle to that average.
              List<Vector3> allEnemyDirections = Enumerable.ToList<Vector3>(Enumerable.Select<TacticalActor, Vector3>((IEnumerable<TacticalActor>) enemies, (Func<TacticalActor, Vector3>) (enemy =>
              {
                Vector3 offset = enemy.Pos - tacActor.Pos;
                offset.y = 0.0f;
                return offset;
              })));
              Vector3 averageDirection = this.GetAverageDirection((ICollection<Vector3>) allEnemyDirections);
              foreach (Vector3 openDirection in openDirections)
              {
                float angle = Vector3.Angle(openDirection, averageDirection);
                if (angle < bestAngle)
                {
                  bestAngle = angle;
                  bestDirection = openDirection;
                }
              }
              dir.Direction = bestDirection;
            }
          }
        }
      }
      return score;
    }

    /// <summary>
    /// Plain mean of the offsets, which are not normalised, so farther enemies pull the result
    /// harder than nearer ones.
    /// </summary>
    private Vector3 GetAverageDirection(ICollection<Vector3> directions)
    {
      Vector3 directionSum = Vector3.zero;
      foreach (Vector3 direction in (IEnumerable<Vector3>) directions)
        directionSum += direction;
      return directionSum / (float) directions.Count;
    }

    /// <summary>
    /// Lazily yields each enemy whose flattened offset lies within half of ShieldProtectionFOV of
    /// actorDir; the default of 85 gives 42.5 degrees to either side.
    /// </summary>
    private IEnumerable<TacticalActor> GetEnemiesInShieldProtectionFOV(
      Vector3 actorPos,
      Vector3 actorDir,
      IEnumerable<TacticalActor> enemies)
    {
      foreach (TacticalActor enemy in enemies)
      {
        Vector3 offset = enemy.Pos - actorPos;
        offset.y = 0.0f;
        // The small tolerance lets in enemies that sit exactly on the cone's edge.
        if (Utl.LesserThanOrEqualTo(Vector3.Angle(actorDir, offset), this.Def.ShieldProtectionFOV / 2f, 1E-05f))
          yield return enemy;
      }
    }
  }
}
