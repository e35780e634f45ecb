/*
 * Applies an ability def's lasting modifiers to its actor while the ability is present.
 * AbilityAdded first strips stat modifications whose source is the def, then adds direct stat
 * modifications, item-tag stat modifications and damage keyword pairs; AbilityRemovingStart
 * removes the same three groups. The def object serves as the modification source, tying additions
 * to removals.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class PassiveModifierAbility : TacticalAbility
  {
    public PassiveModifierAbilityDef PassiveModifierAbilityDef => (PassiveModifierAbilityDef) this.BaseDef;

    public override void AbilityAdded()
    {
      base.AbilityAdded();
      // Clears modifications already sourced from this def on every targeted stat first, so a
      // repeated addition does not stack on earlier entries; stats the actor lacks are skipped by
      // the null check.
      foreach (EquipmentItemTagStatModification tagStatModification in this.PassiveModifierAbilityDef.ItemTagStatModifications)
      {
        this.TacticalActor.CharacterStats.TryGetStat(tagStatModification.EquipmentStatModification.TargetStat)?.RemoveStatModificationsWithSource((object) this.PassiveModifierAbilityDef);
      }
      foreach (ItemStatModification statModification in this.PassiveModifierAbilityDef.StatModifications)
        this.TacticalActor.CharacterStats.TryGetStat(statModification.TargetStat)?.RemoveStatModificationsWithSource((object) this.PassiveModifierAbilityDef);
      foreach (ItemStatModification statModification in this.PassiveModifierAbilityDef.StatModifications)
        this.TacticalActor.Status.AddStatModification(statModification.GetStatModification((object) this.PassiveModifierAbilityDef));
      // Each of the three arrays must be non-null, since foreach and Length throw on null; an
      // empty item-tag array skips the call.
      if (this.PassiveModifierAbilityDef.ItemTagStatModifications.Length != 0)
        this.TacticalActor.AddItemTagModifications(this.PassiveModifierAbilityDef.ItemTagStatModifications, (object) this.PassiveModifierAbilityDef);
      foreach (DamageKeywordPair damageKeywordPair in this.PassiveModifierAbilityDef.DamageKeywordPairs)
        this.TacticalActor.AddDamageKeywordPair(damageKeywordPair);
    }

    public override void AbilityRemovingStart()
    {
      base.AbilityRemovingStart();
      // Removal mirrors AbilityAdded group by group, using the def again as the source.
      foreach (ItemStatModification statModification in this.PassiveModifierAbilityDef.StatModifications)
        this.TacticalActor.Status.RemoveStatModification(statModification.GetStatModification((object) this.PassiveModifierAbilityDef));
      if (this.PassiveModifierAbilityDef.ItemTagStatModifications.Length != 0)
        this.TacticalActor.RemoveItemTagModifications(this.PassiveModifierAbilityDef.ItemTagStatModifications, (object) this.PassiveModifierAbilityDef);
      foreach (DamageKeywordPair damageKeywordPair in this.PassiveModifierAbilityDef.DamageKeywordPairs)
        this.TacticalActor.RemoveDamageKeywordPair(damageKeywordPair);
    }
  }
}
