/*
 * Produces movement destinations for the acting unit within a distance band around its current
 * position. FillTargets can stop early when the move ability is disabled, then takes positions
 * from GetMovementDataInRange, which filters map positions by orthogonality, by whether the unit
 * can stand there and, when enabled, by a path check. Each position becomes one target scored 1.
 * After an earlier generator, it instead becomes one merged target per earlier target, keeping
 * that target's score. No update is yielded, so the whole list fills on the first step.
 */
using System;
using System.Collections.Generic;
using Base.AI;
using Base.Core;
using Base.Levels;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using Base.Entities.Abilities;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
  public class AISelfRangeZoneTargetGenerator : AITargetGenerator
  {
    /// <summary>
    /// Ignores the ActorIsDisabled state when asking whether the move ability is enabled.
    /// </summary>
    private readonly IgnoredAbilityDisabledStatesFilter _ignoredDisabledStatesFilter = new IgnoredAbilityDisabledStatesFilter(new AbilityDisabledState[] { AbilityDisabledState.ActorIsDisabled });

    public AISelfRangeZoneTargetGeneratorDef Def => (AISelfRangeZoneTargetGeneratorDef) this.BaseDef;

    public override IEnumerator<NextUpdate> FillTargets(
      AIFaction faction,
      IAIActor actor,
      object context,
      AITargetGenerator prevGen,
      IList<AIScoredTarget> prevGenTargets,
      IList<AIScoredTarget> targets)
    {
      TacticalActor tacticalActor = (TacticalActor) actor;
      MoveAbility ability = tacticalActor.GetAbility<MoveAbility>();
      if (this.Def.CheckMoveAbilityEnabled && !ability.IsEnabled((IAbilityDisabledStatesFilter) this._ignoredDisabledStatesFilter))
        yield break;
      foreach (MoveAbilityTargetData movementDataInRange in this.GetMovementDataInRange(tacticalActor, ability))
      {
        TacAITarget tacAiTarget = new TacAITarget()
        {
          Pos = movementDataInRange.Position,
          PathLength = movementDataInRange.PathLength
        };
        // Every position is crossed with every earlier target. For example, 10 positions and 4
        // earlier targets add 40 entries, and an empty earlier list adds none.
        if (prevGen != null)
        {
          foreach (AIScoredTarget prevGenTarget in (IEnumerable<AIScoredTarget>) prevGenTargets)
          {
            TacAITarget mergedTarget = new TacAITarget()
            {
              Pos = tacAiTarget.Pos,
              PathLength = tacAiTarget.PathLength
            };
            mergedTarget.MergeWith(prevGenTarget.Target);
            AIScoredTarget aiScoredTarget = new AIScoredTarget()
            {
              Target = (IAITarget) mergedTarget,
              Score = prevGenTarget.Score
            };
            targets.Add(aiScoredTarget);
          }
        }
        else
        {
          AIScoredTarget aiScoredTarget = new AIScoredTarget()
          {
            Target = (IAITarget) tacAiTarget,
            Score = 1f
          };
          targets.Add(aiScoredTarget);
        }
      }
    }

    private IEnumerable<MoveAbilityTargetData> GetMovementDataInRange(
      TacticalActor actor,
      MoveAbility moveAbility)
    {
      // One path request is built here and shared by every GetTargetDataFor call below.
      TacticalPathRequest pathRequest = actor.TacticalLevel.GetAiPathRequest(actor, actor.AIActor.MaxPathLength);
      foreach (Vector3 positionsInRange in TacticalMap.GetPositionsInRange(actor.Pos, this.Def.MinRange, this.Def.MaxRange))
      {
        if (this.Def.OrthogonalPositions)
        {
          Vector3 horizontalOffset = positionsInRange - actor.Pos;
          horizontalOffset.y = 0.0f;
          bool isOrthogonal = false;
          foreach (Vector3 orthogonalGridDirection in TacticalMap.OrthogonalGridDirections)
          {
            // An offset counts as orthogonal when its flattened dot product with any grid
            // direction is within 0.01 of zero. For example, (0,0,3) against (1,0,0) gives 0 and
            // passes.
            if (Utl.Equals(Vector3.Dot(horizontalOffset, orthogonalGridDirection), 0.0f, 0.01f))
            {
              isOrthogonal = true;
              break;
            }
          }
          if (!isOrthogonal)
            continue;
        }
        if (actor.TacticalPerception.CanStandAt(positionsInRange))
        {
          // Without the check, positions are yielded with no path computed, so PathLength keeps
          // its default.
          if (this.Def.CheckMoveAbilityEnabled)
          {
            MoveAbilityTargetData targetDataFor = moveAbility.GetTargetDataFor(positionsInRange, false, pathRequest);
            // A null result drops the position from the output.
            if (targetDataFor != null)
              yield return targetDataFor;
          }
          else
            yield return new MoveAbilityTargetData()
            {
              Position = positionsInRange
            };
        }
      }
    }
  }
}
