/*
 * A def with no fields that binds the waypoint target generator and exposes it in the editor's
 * target generator menu.
 */
using Base.AI.Defs;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
  [DefTarget(typeof (AIWaypointTargetGenerator))]
  [CreateAssetMenu(fileName = "Waypoint_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/Waypoint_AITargetGeneratorDef")]
  public class AIWaypointTargetGeneratorDef : AITargetGeneratorDef
  {
  }
}
