/*
 * A hurt-reaction ability that fills mist voxels around the actor in expanding waves. Activate
 * queues SpawnMistCrt. That coroutine plays the action animation, waits up to 10 seconds for the
 * SpawnMist animation event, then waits PropagationsDelay. It then gathers the mist voxels, sorts
 * them nearest first from the offset origin, and converts them in batches with a pause between
 * batches. Afterwards it updates the voxel matrix once and applies the optional cooldown status.
 */
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels.Mist;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class SpawnMistAbility : TacticalHurtReactionAbility
  {
    public SpawnMistAbilityDef SpawnMistAbilityDef
    {
      get
      {
        return (SpawnMistAbilityDef) this.BaseDef;
      }
    }

    public override bool HasValidTargets
    {
      get
      {
        // Needs no target, so it always reports valid targets.
        return true;
      }
    }

    public override void Activate(object parameter)
    {
      base.Activate(parameter);
      this.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.SpawnMistCrt), parameter);
    }

    protected virtual IEnumerator<NextUpdate> SpawnMistCrt(PlayingAction action)
    {
      AnimationClip animClip = this.TacticalActor.ActorAnimActions.GetAnimAction<TacActorSimpleAbilityAnimActionDef>((TacticalAbility) this)?.Clip;
      AnimationClip defaultActionClip = this.TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip;
      this.TacticalActor.AnimatorOverrides[defaultActionClip] = animClip;
      this.TacticalActor.AnimatorOverrides.ApplyOverrides();
      yield return Timing.Call(this.DoActionAnimation(false));
      yield return Timing.Call(this.AnimEvents.WaitForEvent("SpawnMist", 10f));
      yield return NextUpdate.Seconds(this.SpawnMistAbilityDef.PropagationsDelay);
      // The number of propagation iterations is HorizontalRadius plus one; a radius of 5 gives 6
      // iterations.
      int maxCounter = this.SpawnMistAbilityDef.HorizontalRadius + 1;
      Vector3 origin = this.Actor.Pos + this.SpawnMistAbilityDef.SpawnPositionOffset;
      TacticalVoxelMatrix voxelMatrix = this.TacticalActor.TacticalLevel.VoxelMatrix;
      List<TacticalVoxel> voxels = voxelMatrix.GetMistVoxelsForPropagationIterations(origin, maxCounter);
      // Sorting by squared distance puts the nearest voxels first, so the mist spreads outward
      // from the origin.
      voxels.Sort((Comparison<TacticalVoxel>) ((x, y) =>
      {
        Vector3 offset = x.Position - origin;
        double xSqrDistance = (double) offset.sqrMagnitude;
        offset = y.Position - origin;
        double ySqrDistance = (double) offset.sqrMagnitude;
        return xSqrDistance.CompareTo(ySqrDistance);
      }));
      // For example, 60 voxels over 6 iterations gives batches of 10, with pauses after indices
      // 10, 20, 30, 40 and 50. With fewer voxels than iterations this is 0, and the guard below
      // skips all pauses.
      int voxelsPerPropagation = voxels.Count / maxCounter;
      for (int i = 0; i < voxels.Count; ++i)
      {
        voxels[i].SetVoxelType(TacticalVoxelType.Mist, 0f, 0f);
        voxels[i].SetTouchingGround(false);
        if (i != 0 && voxelsPerPropagation != 0 && i % voxelsPerPropagation == 0)
          yield return NextUpdate.Seconds(this.SpawnMistAbilityDef.SecondsBetweenPropagations);
      }
      // The matrix is updated once, after every voxel has been changed.
      voxelMatrix.UpdateVoxelMatrix();
      if ((UnityEngine.Object) this.SpawnMistAbilityDef.CooldownStatusDef != (UnityEngine.Object) null)
        this.TacticalActor.Status.ApplyStatus<CooldownStatus>((StatusDef) this.SpawnMistAbilityDef.CooldownStatusDef, (object) null);
    }
  }
}
