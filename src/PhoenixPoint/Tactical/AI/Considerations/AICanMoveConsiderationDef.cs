/*
 * Def for the can-move consideration; setting InvertResult makes it score 1 when no waypoint is
 * reachable.
 */
using Base.AI.Defs;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "CanMove_AIConsiderationDef", menuName = "Defs/AI/Considerations/CanMove_AIConsiderationDef")]
  [DefTarget(typeof (AICanMoveConsideration))]
  public class AICanMoveConsiderationDef : AIConsiderationDef
  {
    public bool InvertResult;
  }
}
