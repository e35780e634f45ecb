/*
 * Empty def whose only job is to link the can-shoot consideration to a def asset through its menu
 * and DefTarget attributes.
 */
using Base.AI.Defs;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "CanShoot_AIConsiderationDef", menuName = "Defs/AI/Considerations/CanShoot_AIConsiderationDef")]
  [DefTarget(typeof (AICanShootConsideration))]
  public class AICanShootConsiderationDef : AIConsiderationDef
  {
  }
}
