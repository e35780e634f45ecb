/*
 * Configures SurveillanceAbility: the tag that hides actors from it, plus an optional status for
 * the user and an optional event, both used only when at least one target is detected.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "SurveillanceAbilityDef", menuName = "Defs/Abilities/Tactical/SurveillanceAbility")]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalAbilityDef))]
  public class SurveillanceAbilityDef : TacticalAbilityDef
  {
    [Header("Surveillance Ability")]
    [Tooltip("Actors with this tag will be ignored by the surveillance ability.")]
    public GameTagDef CloakedTag;
    [Tooltip("Status is applied on the ability holder.")]
    public TacStatusDef StatusOnDetection;
    [Tooltip("Event that plays when the surveillance ability detects a target within the SensorRange.")]
    public TacticalEventDef EventOnDetection;
  }
}
