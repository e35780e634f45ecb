using Base.Eventus;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical
{
  /// <summary>
  /// Context of an impact: a projectile's hit, placed at the hit point with the damage it did and
  /// the weapon that fired, or an object breaking at its own position. The surface is the material
  /// of the collider that was hit.
  /// </summary>
  public class TacImpactEventContext : BaseEventContext, IWorldEventContext, IPhysicsMaterialProvider, IUsedItemProvider
  {
    private readonly Weapon _weapon;

    public TacImpactEventContext(object sender, DamageResult damageResult, Quaternion hitDirection, Weapon weapon)
    {
      this.Sender = sender;
      this.DamageResult = damageResult;
      this.HitDirection = hitDirection;
      this._weapon = weapon;
      this.TargetTransform = damageResult.ImpactHit.Collider.transform;
      this.TargetPosition = damageResult.ImpactHit.Point;
    }

    public TacImpactEventContext(object sender, Transform targetTransform, Vector3 targetPosition)
    {
      this.Sender = sender;
      this.TargetTransform = targetTransform;
      this.TargetPosition = targetPosition;
    }

    public override object Sender { get; }

    public Transform TargetTransform { get; }

    public Vector3 TargetPosition { get; }

    public DamageResult DamageResult { get; }

    public Quaternion? HitDirection { get; }

    public SurfaceTypeInfo GetSurfaceType()
    {
      Collider collider = this.DamageResult.ImpactHit.Collider;
      if (collider == null && this.TargetTransform != null)
      {
        collider = this.TargetTransform.GetComponent<Collider>();
      }
      return new SurfaceTypeInfo(collider != null ? collider.sharedMaterial : null, false);
    }

    public Item GetUsedItem()
    {
      return this._weapon;
    }
  }
}
