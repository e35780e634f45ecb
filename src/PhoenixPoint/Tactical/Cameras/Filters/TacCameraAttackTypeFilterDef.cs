/*
 * Passes or rejects camera events by the attack type of the ability target in the director
 * parameters. ShouldMatch chooses whether a match or a mismatch passes.
 */
using Base.Cameras;
using Base.Cameras.Filters;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
namespace PhoenixPoint.Tactical.Cameras.Filters
{
  public class TacCameraAttackTypeFilterDef : CameraFilterDef, INode
  {
    public bool ShouldMatch = true;
    public AttackType AttackType;

    public override bool Filter(CameraDirectorState state)
    {
      AttackType? targetAttackType = (state.GetParams() as TacCamDirectorParams)?.AbilityTarget?.AttackType;
      int isMatch = targetAttackType.GetValueOrDefault() == this.AttackType & targetAttackType.HasValue ? 1 : 0;
      // Missing parameters or target count as a mismatch, so with ShouldMatch false they pass.
      return this.ShouldMatch && isMatch != 0 || !this.ShouldMatch && isMatch == 0;
    }

    public string GetName() => "Attack is " + (this.ShouldMatch ? "" : "not ") + this.AttackType.ToString();
  }
}
