/*
 * Names the PreparingStatusDef that StartPreparingAbility applies to its actor.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "StartPreparingAbilityDef", menuName = "Defs/Abilities/Tactical/HurtReaction/StartPreparingAbility")]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalHurtReactionAbilityDef))]
  public class StartPreparingAbilityDef : TacticalHurtReactionAbilityDef
  {
    [Header("StartPreparingAbilityDef")]
    public PreparingStatusDef PreparingStatusDef;
  }
}
