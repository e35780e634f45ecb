/*
 * Configures PassiveModifierAbility with three arrays: stat modifications applied straight to the
 * actor, stat modifications that depend on item tags, and extra damage keywords for the actor's
 * attacks. The ability adds these entries when added and removes them when its removal starts.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "PassiveModifierAbilityDef", menuName = "Defs/Abilities/Tactical/PassiveModifier")]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalAbilityDef))]
  public class PassiveModifierAbilityDef : TacticalAbilityDef
  {
    [Space]
    [Header("Direct Stat Application")]
    public ItemStatModification[] StatModifications;
    [Header("Item Tag Dependant Stat Application")]
    public EquipmentItemTagStatModification[] ItemTagStatModifications;
    [Header("Extra DamageKeywords for Attacks")]
    public DamageKeywordPair[] DamageKeywordPairs;
  }
}
