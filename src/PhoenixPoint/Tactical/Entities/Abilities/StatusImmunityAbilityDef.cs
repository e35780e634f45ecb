/*
 * Names the single StatusDef that StatusImmunityAbility reports through GetImmuneToStatusDef.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "StatusImmunityAbilityDef", menuName = "Defs/Abilities/Tactical/Resistance/StatusImmunityAbilityDef")]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalAbilityDef))]
  public class StatusImmunityAbilityDef : TacticalAbilityDef
  {
    [Header("Status Immunity Ability")]
    [Tooltip("Ability blocks this status.")]
    public StatusDef StatusDef;
  }
}
