/*
 * Adds nothing to its ability-consideration base; it only ties the def asset to the action-point
 * consideration, which calls the inherited GetAbility.
 */
using Base.AI.Defs;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "EnoughActionPointsForAbility_AIConsiderationDef", menuName = "Defs/AI/Considerations/EnoughActionPointsForAbility_AIConsiderationDef")]
  [DefTarget(typeof (AIEnoughActionPointsForAbilityConsideration))]
  public class AIEnoughActionPointsForAbilityConsiderationDef : AIAbilityConsiderationDef
  {
  }
}
