/*
 * Accepts ability camera events by how the selected shooting weapon delivers damage, unless the
 * ability is in an exclusion list. The parameters are looked up by the FilterFrom hints, or by
 * none when those are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Cameras.Filters;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
namespace PhoenixPoint.Tactical.Cameras.Filters
{
  public class TacCameraShootTypeFilterDef : CameraFilterDef, INode
  {
    public DamageDeliveryType[] DamageDeliveryTypes;
    public TacticalAbilityDef[] ExcludedAbilities;
    public CameraDirectorHint[] FilterFrom;

    public override bool Filter(CameraDirectorState state)
    {
      if (!(state.GetParams(this.FilterFrom ?? new CameraDirectorHint[0]) is TacAbilityDirectorParams @params))
        return false;
      // Exclusion is checked first, so an excluded ability fails even when its delivery type is
      // listed.
      if (((IEnumerable<TacticalAbilityDef>) this.ExcludedAbilities).Contains<TacticalAbilityDef>(@params.Ability.TacticalAbilityDef))
        return false;
      return @params.Weapon != null && ((IEnumerable<DamageDeliveryType>) this.DamageDeliveryTypes).Contains<DamageDeliveryType>(@params.Weapon.GetDamagePayload().DamageDeliveryType);
    }

    public string GetName()
    {
      string typeNames = "";
      // Each name is followed by " or ", so types A and B give "A or B or ".
      foreach (DamageDeliveryType damageDeliveryType in this.DamageDeliveryTypes)
        typeNames = typeNames + Global.GetName((Enum) damageDeliveryType) + " or ";
      return "Damage Delivery Type is one of " + typeNames;
    }
  }
}
