/*
 * Component on an effect prefab that clones its own game object and places the copy at a target.
 * Spawn first decides whether to parent the copy, then may move the spawn point to a named socket
 * under the target, sets a base rotation and adds PositionOffset. When a hit is given and
 * UseHitAlignment is on, it then snaps the copy and re-aligns it to that hit. Later steps override
 * earlier ones, so hit alignment replaces any rotation chosen before it.
 */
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

    public GameObject Spawn(
      Vector3 targetPosition,
      Transform targetTransform = null,
      CastHit? hit = null,
      Quaternion? orientation = null)
    {
      // The copy is parented only when AttachToTarget is set and a target exists. Otherwise it is
      // created at root level, and an error is logged if attachment was requested.
      bool parented = this.AttachToTarget && (UnityEngine.Object) targetTransform != (UnityEngine.Object) null;
      Transform spawned = parented ? UnityEngine.Object.Instantiate<GameObject>(this.gameObject, targetTransform).transform : UnityEngine.Object.Instantiate<GameObject>(this.gameObject).transform;
      if (this.AttachToTarget && (UnityEngine.Object) targetTransform == (UnityEngine.Object) null)
        UnityEngine.Debug.LogError((object) "Particle tried to attach to parent but no transform found! Instantiating free game object!", (UnityEngine.Object) spawned);
      // The socket lookup runs even without AttachToTarget, so the socket still supplies the
      // position. A missing socket falls back to the target transform itself.
      if ((UnityEngine.Object) targetTransform != (UnityEngine.Object) null && !Global.IsNullOrEmpty(this.AttachmentSocketName))
      {
        Transform socket = UnityUtil.FindTransformInChildren(targetTransform, this.AttachmentSocketName, true);
        if ((UnityEngine.Object) socket == (UnityEngine.Object) null)
        {
          UnityEngine.Debug.LogError((object) (string.Format("{0} not found in target transform {1}! ", (object) this.AttachmentSocketName, (object) targetTransform) + string.Format("Particle spawned with to {0} instead!", (object) targetTransform)), (UnityEngine.Object) spawned);
          socket = targetTransform;
        }
        if (this.AttachToTarget)
          spawned.parent = socket;
        targetPosition = socket.position;
      }
      // Multiplying on the right turns the copy about its own Z axis by a random angle between 0
      // and 360.
      if (this.RandomRotationAroundZ)
        spawned.rotation *= Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360f), Vector3.forward);
      else if (parented && this.UseParentRotation)
        spawned.localRotation = Quaternion.identity;
      else
        spawned.rotation = Quaternion.identity;
      // The offset is added in world space, after any socket position has replaced targetPosition.
      spawned.position = targetPosition + this.PositionOffset;
      if (this.UseHitAlignment && hit.HasValue)
      {
        // Snapping comes before the hit offset, so that small offset is not rounded away.
        if (this.SnapToGrid)
          spawned.position = this.SnapXZToGrid(spawned.position);
        switch (this.HitAlignment)
        {
          case HitAlignment.HitDirection:
            spawned.rotation = orientation.HasValue ? orientation.Value : Quaternion.identity;
            // HitOffset moves along a world axis, not along the rotation just chosen.
            spawned.position += Vector3.back * this.HitOffset;
            break;
          case HitAlignment.SurfaceNormal:
            spawned.rotation = Quaternion.LookRotation(hit.Value.Normal);
            spawned.position += Vector3.forward * this.HitOffset;
            break;
          default:
            throw new NotImplementedException("ProjectileHitVisual.Spawn: unhandled effect alignment");
        }
      }
      return spawned.gameObject;
    }

    /// <summary>
    /// Floors x and z to whole units, then shifts both by half of GridSize. With GridSize 1, (2.7,
    /// y, -0.3) becomes (2.5, y, -0.5).
    /// </summary>
    private Vector3 SnapXZToGrid(Vector3 pos) => new Vector3(Mathf.Floor(pos.x), pos.y, Mathf.Floor(pos.z)) + new Vector3(this.GridSize / 2f, 0.0f, this.GridSize / 2f);
  }
}
