/*
 * Moves the AI toward map waypoints. Each waypoint, in shuffled order, becomes a destination as
 * far along the path to it as the unit can move this turn. GetWaypointMovementData does the
 * pathing, and FillTargets wraps each result as a target scored 1 or merges it with every earlier
 * target, keeping that target's score. All the work runs in the first step, since no update is
 * yielded.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.AI;
using Base.Core;
using Base.Levels;
using Base.UI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
  public class AIWaypointTargetGenerator : AITargetGenerator
  {
    public AIWaypointTargetGeneratorDef Def => (AIWaypointTargetGeneratorDef) this.BaseDef;

    public override IEnumerator<NextUpdate> FillTargets(
      AIFaction faction,
      IAIActor actor,
      object context,
      AITargetGenerator prevGen,
      IList<AIScoredTarget> prevGenTargets,
      IList<AIScoredTarget> targets)
    {
      TacticalActor tacticalActor = (TacticalActor) actor;
      foreach (TacAITarget waypointMovementDatum in this.GetWaypointMovementData(tacticalActor))
      {
        if (prevGen != null)
        {
          foreach (AIScoredTarget prevGenTarget in (IEnumerable<AIScoredTarget>) prevGenTargets)
          {
            TacAITarget mergedTarget = new TacAITarget()
            {
              Pos = waypointMovementDatum.Pos,
              PathLength = waypointMovementDatum.PathLength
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
            Target = (IAITarget) waypointMovementDatum,
            Score = 1f
          };
          targets.Add(aiScoredTarget);
        }
      }
      yield break;
    }

    private IEnumerable<TacAITarget> GetWaypointMovementData(TacticalActor actor)
    {
      List<TacAIWaypoint> waypoints = actor.Map.GetActors<TacAIWaypoint>().ToList<TacAIWaypoint>();
      // Shuffling randomises which waypoint comes first in the output. The list is a fresh copy,
      // so the map's own collection is not reordered.
      UnityUtil.Shuffle<TacAIWaypoint>(waypoints);
      foreach (TacAIWaypoint tacAiWaypoint in waypoints)
      {
        // Waypoints the unit already stands on, within 0.6, are skipped.
        if (!actor.IsOnPosition(tacAiWaypoint.Pos, 0.6f))
        {
          if (actor.TacticalPerception.CanStandAt(tacAiWaypoint.Pos))
          {
            NavMeshPathRequest aiPathRequest = actor.TacticalLevel.GetAiPathRequest(actor, actor.AIActor.MaxPathLength);
            aiPathRequest.Src = actor.Pos;
            aiPathRequest.Dst = tacAiWaypoint.Pos;
            aiPathRequest.Calculate();
            if (aiPathRequest.Status == PathStatus.Complete)
            {
              // Takes the point MaxMoveRange along the full path and snaps it to the grid. For
              // example, a waypoint 20 away with a range of 8 gives a stop about 8 along the path.
              Vector3 pos = TacticalMap.SnapXZToGrid(aiPathRequest.PointAtDistanceWithoutLink(actor.MaxMoveRange));
              if (!actor.IsOnPosition(pos, 0.6f))
              {
                // The request is cleared and rerun to the snapped point, so the yielded PathLength
                // measures the shorter leg rather than the whole route.
                aiPathRequest.Clear();
                aiPathRequest.Dst = pos;
                aiPathRequest.Calculate();
                if (aiPathRequest.Status == PathStatus.Complete)
                  yield return new TacAITarget()
                  {
                    Pos = pos,
                    PathLength = aiPathRequest.Length
                  };
              }
            }
          }
        }
      }
    }
  }
}
