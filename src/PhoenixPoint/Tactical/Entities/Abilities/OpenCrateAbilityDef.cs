/*
 * Asset type for OpenCrateAbility with no fields of its own; its settings come from
 * TacticalAbilityDef.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "OpenCrateAbilityDef", menuName = "Defs/Abilities/Tactical/OpenCrateAbility")]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalAbilityDef))]
  public class OpenCrateAbilityDef : TacticalAbilityDef
  {
  }
}
