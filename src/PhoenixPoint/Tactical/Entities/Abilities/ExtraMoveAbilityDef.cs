/*
 * Holds the tunable data for the extra move ability, read by ExtraMoveAbility when it gives action
 * points back.
 */
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Defs class defining metadata for ExtraMoveAbility.
  /// </summary>
  [CreateAssetMenu(fileName = "ExtraMoveAbilityDef", menuName = "Defs/Abilities/Tactical/ExtraMove")]
  [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
  public class ExtraMoveAbilityDef : TacticalAbilityDef
  {
    /// <summary>
    /// Percent of maximum action points added back; with 50 and a maximum of 4, ExtraMoveAbility
    /// adds 4 * 50 / 100 = 2.
    /// </summary>
    [Range(0f, 100f)]
    public float ActionPointsReturnedPerc = 50;
  }
}
