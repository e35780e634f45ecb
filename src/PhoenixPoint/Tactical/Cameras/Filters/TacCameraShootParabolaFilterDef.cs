/*
 * Accepts ability camera events for lobbed shots. The parameters must carry a weapon whose damage
 * payload is delivered as a parabola or sphere, with a high enough height-to-length ratio, fired
 * over at least a minimum distance. Any failed check returns false at once.
 */
using Base.Cameras;
using Base.Cameras.Filters;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
namespace PhoenixPoint.Tactical.Cameras.Filters
{
  public class TacCameraShootParabolaFilterDef : CameraFilterDef, INode
  {
    public float MinParabolaHeightToLengthRatio = 0.5f;

    public float MinDistanceToTarget = 10f;

    public CameraDirectorHint[] FilterFrom;

    public override bool Filter(CameraDirectorState state)
    {
      if (!(state.GetParams(this.FilterFrom ?? new CameraDirectorHint[0]) is TacAbilityDirectorParams @params))
        return false;

      var weapon = @params.Weapon;
      if (weapon == null)
        return false;

      var damagePayload = weapon.GetDamagePayload();
      if (damagePayload.DamageDeliveryType != DamageDeliveryType.Parabola && damagePayload.DamageDeliveryType != DamageDeliveryType.Sphere)
        return false;

      // Equal values pass: with the default 0.5, a ratio of 0.5 is kept and 0.4 is rejected.
      if (this.MinParabolaHeightToLengthRatio > (double) damagePayload.ParabolaHeightToLengthRatio)
        return false;
      
      float magnitude = (@params.OriginPosition - @params.TargetPosition).magnitude;

      // Measured from origin to target position; with the default 10, a distance of 12 passes and
      // 9 fails.
      return this.MinDistanceToTarget <= (double) magnitude;
    }

    public string GetName() => string.Format("Min Parabola Height to Length Ratio {0} and Min Distance To Target {1}", (object) this.MinParabolaHeightToLengthRatio, (object) this.MinDistanceToTarget);
  }
}
