/*
 * Holds the fall tuning that FallNoSupportAbility reads through its properties.
 */
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Defs class defining metadata for FallNoSupportAbility.
  /// </summary>
  [CreateAssetMenu(fileName = "FallNoSupportAbilityDef", menuName = "Defs/Abilities/Tactical/FallNoSupport")]
  [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
  public class FallNoSupportAbilityDef : TacticalAbilityDef
  {
    /// <summary>
    /// Widest angle from straight down at which a landing point is accepted; it also sets the
    /// horizontal search radius.
    /// </summary>
    [Header("Fall data")]
    public float MaxFallSlopeDegrees = 30;
    /// <summary>
    /// Damage per unit of height, applied only when the actor lands somewhere it can stand.
    /// </summary>
    public float FallDamagePerUnitHeight = 1;
  }
}
