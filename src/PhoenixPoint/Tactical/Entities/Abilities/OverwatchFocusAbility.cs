/*
 * A passive ability that exposes OverwatchWeaponSpreadMultiplier from its def; it has no
 * activation, targeting or state of its own.
 */
using Base.Core;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class OverwatchFocusAbility : TacticalAbility
  {
    public OverwatchFocusAbilityDef OverwatchFocusAbilityDef => (OverwatchFocusAbilityDef) this.BaseDef;

    public float OverwatchWeaponSpreadMultiplier => this.OverwatchFocusAbilityDef.OverwatchWeaponSpreadMultiplier;
  }
}
