/*
 * Asset type for MoveAbility; it adds no fields and binds TacticalAbilityDef settings to
 * MoveAbility through DefTarget.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "MoveAbilityDef", menuName = "Defs/Abilities/Tactical/Move")]
  [DefTarget(typeof (MoveAbility))]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalAbilityDef))]
  public class MoveAbilityDef : TacticalAbilityDef
  {
  }
}
