/*
 * Asset type for OverwatchAbility; OverwatchStatus is the status StartOverwatch applies to the
 * actor and then gives the target cone.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "OverwatchAbilityDef", menuName = "Defs/Abilities/Tactical/Overwatch")]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalAbilityDef))]
  public class OverwatchAbilityDef : TacticalAbilityDef
  {
    public OverwatchStatusDef OverwatchStatus;
  }
}
