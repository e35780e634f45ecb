/*
 * Gives 1 when the actor can complete a path from its current position to at least one AI waypoint
 * on the map, and 0 otherwise; the def can invert the answer.
 */
using Base.AI;
using Base.Defs;
using Base.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AICanMoveConsideration : AIConsideration
  {
    public new AICanMoveConsiderationDef Def => (AICanMoveConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacticalActor = (TacticalActor) actor;
      bool canReachWaypoint = false;
      foreach (TacAIWaypoint waypoint in tacticalActor.Map.GetActors<TacAIWaypoint>())
      {
        // Each waypoint gets a fresh request capped at the AI actor's MaxPathLength, and the loop
        // stops at the first complete path.
        TacticalPathRequest aiPathRequest = tacticalActor.TacticalLevel.GetAiPathRequest(tacticalActor, tacticalActor.AIActor.MaxPathLength);
        aiPathRequest.Src = tacticalActor.Pos;
        aiPathRequest.Dst = waypoint.Pos;
        aiPathRequest.UseAStar = true;
        // A path that ends within 2 units of the waypoint counts as reaching it.
        aiPathRequest.DestinationRadius = 2f;
        aiPathRequest.Calculate();
        if (aiPathRequest.Status == PathStatus.Complete)
        {
          canReachWaypoint = true;
          break;
        }
      }
      // With no waypoints the check stays false, so inverted mode then returns 1.
      if (this.Def.InvertResult)
        canReachWaypoint = !canReachWaypoint;
      if (!canReachWaypoint)
        return 0.0f;
      return 1f;
    }
  }
}
