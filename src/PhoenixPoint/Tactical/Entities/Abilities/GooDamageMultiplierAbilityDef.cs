/*
 * Def data for GooDamageMultiplierAbility: which damage type it scales and by what factor.
 */
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Defs class defining metadata for GooDamageMultiplierAbility.
  /// </summary>
  [CreateAssetMenu(fileName = "GooDamageResistanceAbilityDef", menuName = "Defs/Abilities/Tactical/Resistance/GooDamageResistanceAbilityDef")]
  [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
  public class GooDamageMultiplierAbilityDef : AddNavAreasAbilityDef
  {
    /// <summary>
    /// The only damage type def that GooDamageMultiplierAbility.AffectsDamageType accepts.
    /// </summary>
    [Header("Goo DamageResistance AbilityDef")]
    public DamageTypeBaseEffectDef DamageTypeDef;
    /// <summary>
    /// Returned unchanged by GetMultiplier; the default of 0.5 sits below 1.
    /// </summary>
    [Min(0)]
    [Tooltip("If it is > 1 resistance becomes a vulnerability")]
    public float Multiplier = 0.5f;
  }
}
