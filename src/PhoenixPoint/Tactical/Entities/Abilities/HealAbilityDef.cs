/*
 * Def data for HealAbility: which kinds of healing it performs and how much, its charge cost, and
 * an optional extra effect. The effect's conditions also make an actor a valid target. GetValue
 * exposes the two heal amounts by name, for lookups from outside the def.
 */
using System;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Entities.Effects;
using Base.Entities.Effects.ApplicationConditions;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using UnityEngine;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Defs class defining metadata for HealAbility.
  /// </summary>
  [DontCreateDefaultDefInstance]
  [CreateAssetMenu(fileName = "HealAbilityDef", menuName = "Defs/Abilities/Tactical/Heal")]
  [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
  public class HealAbilityDef : TacticalAbilityDef, IInterpolatableObject
  {
    [Header("Heal Ability Gameplay")]
    public bool HealBodyParts = true;

    /// <summary>
    /// In HealAbility this flag only widens target selection to actors with damaged armour.
    /// </summary>
    public bool RestoresArmour;

    public float BodyPartHealAmount;

    public float GeneralHealAmount;

    /// <summary>
    /// Taken from the executing equipment after each heal; 0 costs nothing.
    /// </summary>
    public uint ConsumedCharges;
    
    [Tooltip("If there's additional effects then target generation will check the effect conditions")]
    public EffectConditionDef[] EffectConditions;

    public EffectDef AdditionalEffectDef;

    public override object GetValue(string key)
    {
      // Lowercasing makes the key match regardless of case; any key other than the two heal
      // amounts throws.
      key = key.ToLower();
      switch (key)
      {
        case "bodyparthealamount":
          return BodyPartHealAmount;
        case "generalhealamount":
          return GeneralHealAmount;
        default:
          throw new ArgumentException("No such value exists for the given key: " + key + " at " + name);
      }
    }
  }
}
