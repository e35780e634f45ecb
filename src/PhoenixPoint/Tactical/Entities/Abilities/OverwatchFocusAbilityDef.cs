/*
 * Asset type for OverwatchFocusAbility holding one tunable value, the overwatch weapon spread
 * multiplier, which is 1.5 unless the asset sets another value.
 */
using Base.Entities.Abilities;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "OverwatchFocusAbilityDef", menuName = "Defs/Abilities/Tactical/OverwatchFocus")]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalAbilityDef))]
  public class OverwatchFocusAbilityDef : TacticalAbilityDef
  {
    [Header("OverwatchFocusAbilityDef")]
    public float OverwatchWeaponSpreadMultiplier = 1.5f;
  }
}
