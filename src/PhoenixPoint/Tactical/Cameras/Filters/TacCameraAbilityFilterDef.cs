/*
 * Matches camera events raised by one specific tactical ability. The director state's parameters,
 * looked up by the FilterFrom hints (or none when null), must be ability parameters whose ability
 * definition is the configured one.
 */
using Base.Cameras;
using Base.Cameras.Filters;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
namespace PhoenixPoint.Tactical.Cameras.Filters
{
  public class TacCameraAbilityFilterDef : CameraFilterDef, INode
  {
    public TacticalAbilityDef TacticalAbilityDef;
    public CameraDirectorHint[] FilterFrom;

    public override bool Filter(CameraDirectorState state) => (Object) (state.GetParams(this.FilterFrom ?? new CameraDirectorHint[0]) as TacAbilityDirectorParams)?.Ability.TacticalAbilityDef == (Object) this.TacticalAbilityDef;

    public string GetName() => "Ability is " + this.TacticalAbilityDef.ViewElementDef.Name;
  }
}
