using System;
using Base;
using Base.Core;
using Base.Levels;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
  public class ParticleSpawnSettings : MonoBehaviour
  {
    public float HitOffset = 0.02f;
    public float GridSize = 1f;
    [Header("Initial Spawn Transform")]
    public Vector3 PositionOffset;
    public bool RandomRotationAroundZ;
    [Header("Target Attachment Settings")]
    public bool AttachToTarget;
    public string AttachmentSocketName;
    public bool UseParentRotation;
    [Header("Impact Hit Alignment")]
    public bool UseHitAlignment;
    public HitAlignment HitAlignment;
    public bool SnapToGrid;

    /// <summary>
    /// Creates a copy of this prefab and places it at the target. Parenting happens only when
    /// AttachToTarget is set and a target exists; otherwise the copy is a free root object.
    /// </summary>
    public GameObject Spawn(
      Vector3 targetPosition,
      Transform targetTransform = null,
      CastHit? hit = null,
      Quaternion? orientation = null)
    {
      bool flag = this.AttachToTarget && (UnityEngine.Object) targetTransform != (UnityEngine.Object) null;
      Transform transform1 = flag ? UnityEngine.Object.Instantiate<GameObject>(this.gameObject, targetTransform).transform : UnityEngine.Object.Instantiate<GameObject>(this.gameObject).transform;
      // Still spawns, unparented, so a missing target logs an error instead of dropping the
      // effect.
      if (this.AttachToTarget && (UnityEngine.Object) targetTransform == (UnityEngine.Object) null)
        UnityEngine.Debug.LogError((object) "Particle tried to attach to parent but no transform found! Instantiating free game object!", (UnityEngine.Object) transform1);
      // A socket name moves the spawn point to the socket even when AttachToTarget is off; without
      // a target transform, targetPosition is kept as passed in.
      if ((UnityEngine.Object) targetTransform != (UnityEngine.Object) null && !Global.IsNullOrEmpty(this.AttachmentSocketName))
      {
        Transform transform2 = UnityUtil.FindTransformInChildren(targetTransform, this.AttachmentSocketName, true);
        if ((UnityEngine.Object) transform2 == (UnityEngine.Object) null)
        {
          UnityEngine.Debug.LogError((object) (string.Format("{0} not found in target transform {1}! ", (object) this.AttachmentSocketName, (object) targetTransform) + string.Format("Particle spawned with to {0} instead!", (object) targetTransform)), (UnityEngine.Object) transform1);
          // Falls back to the target root so the effect still lands on the target.
          transform2 = targetTransform;
        }
        if (this.AttachToTarget)
          transform1.parent = transform2;
        targetPosition = transform2.position;
      }
      // These rotations are overwritten by the hit alignment below whenever UseHitAlignment is set
      // and a hit is supplied.
      if (this.RandomRotationAroundZ)
        transform1.rotation *= Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360f), Vector3.forward);
      else if (flag && this.UseParentRotation)
        transform1.localRotation = Quaternion.identity;
      else
        transform1.rotation = Quaternion.identity;
      // Applied in world space, after the socket lookup, so the offset is relative to the socket
      // position.
      transform1.position = targetPosition + this.PositionOffset;
      if (this.UseHitAlignment && hit.HasValue)
      {
        // Snapping runs before the HitOffset nudge, so the nudge is kept off the snapped cell
        // centre.
        if (this.SnapToGrid)
          transform1.position = this.SnapXZToGrid(transform1.position);
        switch (this.HitAlignment)
        {
          case HitAlignment.HitDirection:
            transform1.rotation = orientation.HasValue ? orientation.Value : Quaternion.identity;
            // The offset is a world axis, not the hit direction, so it ignores the rotation just
            // set.
            transform1.position += Vector3.back * this.HitOffset;
            break;
          case HitAlignment.SurfaceNormal:
            transform1.rotation = Quaternion.LookRotation(hit.Value.Normal);
            transform1.position += Vector3.forward * this.HitOffset;
            break;
          default:
            throw new NotImplementedException("ProjectileHitVisual.Spawn: unhandled effect alignment");
        }
      }
      return transform1.gameObject;
    }

    /// <summary>
    /// Floors X and Z to whole units and then adds half of GridSize. With GridSize 1, x = 3.7 gives
    /// 3.5; the floor does not scale with GridSize.
    /// </summary>
    private Vector3 SnapXZToGrid(Vector3 pos) => new Vector3(Mathf.Floor(pos.x), pos.y, Mathf.Floor(pos.z)) + new Vector3(this.GridSize / 2f, 0.0f, this.GridSize / 2f);
  }
}
