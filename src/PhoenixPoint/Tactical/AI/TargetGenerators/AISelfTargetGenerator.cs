/*
 * Makes the acting unit itself the AI target. With no earlier generator it adds one target scored
 * 1. Otherwise it adds one per earlier target, merged with that target and keeping its score. No
 * update is yielded to the scheduler.
 */
using System.Collections.Generic;
using Base.AI;
using Base.Core;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
  public class AISelfTargetGenerator : AITargetGenerator
  {
    public override IEnumerator<NextUpdate> FillTargets(
      AIFaction faction,
      IAIActor actor,
      object context,
      AITargetGenerator prevGen,
      IList<AIScoredTarget> prevGenTargets,
      IList<AIScoredTarget> targets)
    {
      TacticalActor tacticalActor = (TacticalActor) actor;
      // An earlier generator with an empty list makes this add no targets at all.
      if (prevGen != null)
      {
        foreach (AIScoredTarget prevGenTarget in (IEnumerable<AIScoredTarget>) prevGenTargets)
        {
          TacAITarget tacAiTarget = new TacAITarget()
          {
            Actor = tacticalActor
          };
          // Actor is set before merging, so the merge starts from a target that already points at
          // this unit.
          tacAiTarget.MergeWith(prevGenTarget.Target);
          AIScoredTarget aiScoredTarget = new AIScoredTarget()
          {
            Target = (IAITarget) tacAiTarget,
            Score = prevGenTarget.Score
          };
          targets.Add(aiScoredTarget);
        }
      }
      else
      {
        TacAITarget tacAiTarget = new TacAITarget()
        {
          Actor = tacticalActor
        };
        AIScoredTarget aiScoredTarget = new AIScoredTarget()
        {
          Target = (IAITarget) tacAiTarget,
          Score = 1f
        };
        targets.Add(aiScoredTarget);
      }
      yield break;
    }
  }
}
