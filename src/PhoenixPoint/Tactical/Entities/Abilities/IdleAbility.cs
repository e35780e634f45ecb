/*
 * Keeps an actor in an idle stance that tracks a cover pose. Activate stores a Params request and
 * starts IdleAction, a loop that takes one queued request at a time and runs RefreshIdle on it;
 * ForceRefresh queues another request for the running loop, and RequestStop ends it. RefreshIdle
 * picks a pose and either steps out or turns to aim through DoAimOrPeek, or sets animator
 * parameters, aim IK and facing directly. _aimCrt holds the current facing or stepping coroutine,
 * which is stopped on equipment change, on action end and before a new one starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Animations;
using Base.Entities.Effects;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using RootMotion.FinalIK;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class IdleAbility : TacticalAbility
	{
		/// <summary>
		/// Request read by RefreshIdle. A null CoverPose makes it take the best idle pose at the
		/// actor's position. Instant skips peeking and the one-second delay, and is passed on to
		/// the facing calls.
		/// </summary>
		public class Params
		{
			public bool StartIdleAnimOnRandomTime;

			public bool Instant;

			public CoverPose? CoverPose;
		}

		public enum Peek
		{
			None,
			Left,
			Right
		}

		public IdleAbilityDef IdleAbilityDef
		{
			get
			{
				return this.Def<IdleAbilityDef>();
			}
		}

		/// <summary>
		/// Set by each RefreshIdle that gets past its early exits; None whenever the non-peek
		/// branch runs.
		/// </summary>
		public IdleAbility.Peek PeekPose { get; private set; }

		public override bool HasValidTargets
		{
			get
			{
				return true;
			}
		}

		protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
		{
			return AbilityDisabledState.NotDisabled;
		}

		public override bool MutatesGameState
		{
			get
			{
				return false;
			}
		}

		public override bool ShouldForceViewInWaitingState { get; protected set; }

		/// <summary>
		/// The last pose given to SetIdleParams; the peek branch does not update it.
		/// </summary>
		public CoverPose ActivePose { get; private set; }

		/// <summary>
		/// Pose of a request IdleAction has not taken yet; null when nothing is queued or the
		/// queued request has no pose.
		/// </summary>
		public CoverPose? PendingPose
		{
			get
			{
				Params pendingParams = this._pendingParams;
				if (pendingParams == null)
				{
					return null;
				}
				return pendingParams.CoverPose;
			}
		}

		/// <summary>
		/// Pairs with AbilityRemovingStart, which removes this handler. Any equipment change then
		/// stops the aim coroutine and zeroes the aim IK weight.
		/// </summary>
		public void InitCallbacks()
		{
			TacticalActor.Equipments.EquipmentChangedEvent += this.ClearAfterWeaponChange;
		}

		public override void AbilityRemovingStart()
		{
			TacticalActor.Equipments.EquipmentChangedEvent -= this.ClearAfterWeaponChange;
			base.AbilityRemovingStart();
		}

		private void ClearAfterWeaponChange(Equipment selectedEquipment)
		{
			this.StopAimingCrt();
			this.ClearIK();
		}

		public override void Activate(object parameter)
		{
			base.Activate(parameter);
			// A null parameter leaves nothing queued, so the loop just waits for ForceRefresh; a
			// non-null parameter that is not Params throws here.
			this._pendingParams = (Params)parameter;
			base.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.IdleAction), parameter);
		}

		/// <summary>
		/// Replaces any request still queued. The other flags stay false, so the refresh is not
		/// instant and does not randomise the idle start.
		/// </summary>
		public void ForceRefresh(CoverPose? pose = default(CoverPose?))
		{
			this._pendingParams = new Params
			{
				CoverPose = pose
			};
		}

		public void SetIdleParams(CoverPose pose)
		{
			// Alert is true when the faction knows of at least one revealed enemy; CoverType is
			// only written for actors that use covers.
			this.TacticalActor.Animator.SetBool("Alert", this.TacticalActor.TacticalFaction.Vision.GetKnownActors(KnownState.Revealed, FactionRelation.Enemy, false).Any<TacticalActorBase>());
			if (this.TacticalActor.TacticalPerception.UsesCovers)
			{
				int value = (int)pose.CoverInfo.CoverType;
				this.TacticalActor.Animator.SetInteger("CoverType", value);
			}
			this.ActivePose = pose;
		}

		/// <summary>
		/// A deployed shield wins when the actor stands on the pose's grid cell. Otherwise
		/// IsStanding picks the high or low clip, and the alert variant is used when the look-at
		/// target is an enemy.
		/// </summary>
		public AnimationClip GetPoseClipForCoverPose(CoverPose pose)
		{
			ShieldDeployedStatus status = this.TacticalActor.Status.GetStatus<ShieldDeployedStatus>();
			if (status != null && this.TacticalActor.IsOnPosition(pose.GridPos, 0f))
			{
				return this.TacticalActor.GetAbility<DeployShieldAbility>().GetDeployedClip();
			}
			TacActorIdleAnimActionDef activeIdleClips = this.TacticalActor.ActorAnimActions.ActiveIdleClips;
			bool facesEnemy = pose.LookAtTarget != null && this.TacticalActor.RelationTo(pose.LookAtTarget.Actor) == FactionRelation.Enemy;
			if (pose.IsStanding)
			{
				if (!facesEnemy)
				{
					return activeIdleClips.HighIdle;
				}
				return activeIdleClips.HighIdleAlert;
			}
			else
			{
				if (!facesEnemy)
				{
					return activeIdleClips.LowIdle;
				}
				return activeIdleClips.LowIdleAlert;
			}
		}

		private void TrySetupAimIK(CoverPose pose)
		{
			if (pose.LookAtUsedWeapon != null && this.TacticalActor.Equipments.SelectedWeapon != pose.LookAtUsedWeapon)
			{
				Debug.LogError(string.Format("Trying to setup IK for pose with {0}, but currently selected one is {1}. This should not happen!!!", pose.LookAtUsedWeapon, this.TacticalActor.Equipments.SelectedWeapon), this.TacticalActor);
			}
			// The selected weapon is still used after a mismatch. Poses that step out get no IK
			// here, because the stepping path re-targets IK itself.
			Weapon selectedWeapon = this.TacticalActor.Equipments.SelectedWeapon;
			if (selectedWeapon != null && !pose.WillStepout)
			{
				selectedWeapon.TrySetupAimIK(pose.LookAtTarget);
			}
		}

		private AimIK GetAimIK()
		{
			Weapon selectedWeapon = this.TacticalActor.Equipments.SelectedWeapon;
			// The last check is Unity's object test, so a destroyed component also yields null.
			if (selectedWeapon != null && selectedWeapon.EquipmentDef.UseAimIK && selectedWeapon.EquipmentComponent)
			{
				return this.TacticalActor.AimIK;
			}
			return null;
		}

		private IEnumerator<NextUpdate> DoAimOrPeek(CoverPose pose, IdleAbility.Peek peek, PlayingAction action)
		{
			// Logs and ends the coroutine when there is no valid target.
			if (pose.LookAtTarget == null || pose.LookAtTarget.Actor == null)
			{
				Debug.LogError(string.Format("Idle ability of {0} trying to DoAimOrPeek without valid target {1}", this.TacticalActor, pose.LookAtTarget));
				yield break;
			}
			Transform newTargetTr = pose.LookAtTarget.Actor.GetAimPoint();
			List<PathPointInfo> pathPoints;
			bool alreadyAimed;
			// Path branch: the actor steps out along computed points. The alreadyAimed flag ends the
			// coroutine early with no movement and leaves _lastAimTarget unchanged.
			if (PathProcessorUtils.GetAimOrPeekPathPoints(this.TacticalActor, pose, -1, out pathPoints, out alreadyAimed, peek))
			{
				if (alreadyAimed)
				{
					yield break;
				}
				// Re-targets IK at path points flagged RefreshIKTarget as the actor walks them.
				Action<PathPointInfo, PathPointInfo> nodeAction = delegate (PathPointInfo pointInfo, PathPointInfo nextPointInfo)
				{
					if (pointInfo.RefreshIKTarget)
					{
						this.TrySetupAimIK(pose);
					}
				};
				this.StopAimingCrt();
				List<PathNode> points = (from p in pathPoints
										 select (PathNode)new NavMeshPathNode
										 {
											 Position = p.Position
										 }).ToList<PathNode>();
				// Each node's path distance is the straight-line length between consecutive
				// positions.
				PathRequest.UpdatePathDistances(points, (Vector3 v1, Vector3 v2) => (v2 - v1).magnitude);
				this._aimCrt = Timing.Start(this.TacticalActor.TacticalNav.ExecutePoints(points, pathPoints, nodeAction, false), null);
				// IKRefresh animation events arriving while the path plays each re-target the IK
				// once; the queue is disposed when the walk ends.
				using (AnimEventQueue shotQueue = new AnimEventQueue("IKRefresh", this.TacticalActor.AnimEvents))
				{
					while (!this._aimCrt.Stopped)
					{
						if (shotQueue.Events.Count > 0)
						{
							shotQueue.PopEvent();
							this.TrySetupAimIK(pose);
						}
						yield return NextUpdate.NextFrame;
					}
				}
			}
			else
			{
				this.StopAimingCrt();
				float heightOffset;
				Vector3 averageNavNormalInArea = this.TacticalActor.Map.GetAverageNavNormalInArea(this.TacticalActor.Pos, this.TacticalActor.TacticalNav.AgentNavSettings.AgentRadius, this.TacticalActor.TacticalNav.NavAreas, out heightOffset);
				Vector3 newDir = Utl.Get3dDirectionForSurface(pose.FaceDir, averageNavNormalInArea);
				bool surfaceFacing = this.TacticalActor.TacticalNav.TacticalNavDef.SurfaceFacing;
				if (surfaceFacing)
				{
					this.TacticalActor.SetModelYOffset(heightOffset);
				}
				// Turns in place. With surface facing it uses FaceDir projected onto the ground
				// normal; otherwise it uses DirToTarget.
				this._aimCrt = Timing.Start(this.TacticalActor.TacticalNav.FaceWithLerpOnly(surfaceFacing ? newDir : pose.DirToTarget, !surfaceFacing, averageNavNormalInArea), null);
				AimIK aimIK = this.GetAimIK();
				bool useAimIK = aimIK != null;
				// The IK blend is skipped when aiming again at the same target. It still runs if
				// the equipment's ShouldUseAimIK for the requested pose differs from whether AimIK
				// is now enabled.
				if (useAimIK && this._lastAimTarget == newTargetTr)
				{
					useAimIK = false;
					Params @params = action.Param as Params;
					if (@params != null && this.TacticalActor.Equipments.SelectedEquipment != null && @params.CoverPose != null && this.TacticalActor.Equipments.SelectedEquipment.ShouldUseAimIK(@params.CoverPose.Value.GridPos, @params.CoverPose.Value.LookAtTarget.GetWorkingPosition()) != this.TacticalActor.AimIK.enabled)
					{
						useAimIK = true;
					}
				}
				float lastLerpValue = 0f;
				while (!this._aimCrt.Stopped)
				{
					// The IK weight falls from 1 to 0 over the first half of the turn, then rises
					// from 0 to 1. For example, FacingLerp 0.25 gives 0.5, 0.5 gives 0 and 0.75
					// gives 0.5. IK is re-targeted once, on the first frame at or past 0.5.
					if (useAimIK)
					{
						if (this.TacticalActor.TacticalNav.FacingLerp < 0.5f)
						{
							aimIK.solver.IKPositionWeight = 1f - this.TacticalActor.TacticalNav.FacingLerp * 2f;
						}
						else
						{
							if (lastLerpValue <= 0.5f)
							{
								this.TrySetupAimIK(pose);
							}
							aimIK.solver.IKPositionWeight = (this.TacticalActor.TacticalNav.FacingLerp - 0.5f) * 2f;
						}
					}
					lastLerpValue = this.TacticalActor.TacticalNav.FacingLerp;
					yield return NextUpdate.NextFrame;
				}
			}
			// Only reached when neither early exit fired, so the next call can tell a repeat
			// target.
			this._lastAimTarget = newTargetTr;
			yield break;
		}

		private void StopAimingCrt()
		{
			// Does nothing if no coroutine was started or it has already stopped.
			if (this._aimCrt != null && !this._aimCrt.Stopped)
			{
				this._aimCrt.Stop(null);
			}
		}

		private void ClearIK()
		{
			AimIK aimIK = this.GetAimIK();
			if (aimIK)
			{
				aimIK.solver.IKPositionWeight = 0f;
			}
		}

		protected override void OnPlayingActionEnd(PlayingAction action)
		{
			base.OnPlayingActionEnd(action);
			// Stops the facing or stepping coroutine with the action; the IK weight is left as it
			// is.
			this.StopAimingCrt();
		}

		public void RequestStop()
		{
			this.ShouldForceViewInWaitingState = true;
		}

		private IEnumerator<NextUpdate> IdleAction(PlayingAction action)
		{
			this.ShouldForceViewInWaitingState = false;
			// RequestStop is only seen between refreshes, so a running RefreshIdle finishes first.
			while (!this.ShouldForceViewInWaitingState)
			{
				if (this._pendingParams != null)
				{
					Params idleParams = this._pendingParams;
					// Cleared before the refresh runs, so a ForceRefresh during it queues exactly
					// one more run.
					this._pendingParams = null;
					yield return Timing.Call(this.RefreshIdle(idleParams, action), null);
				}
				else
				{
					yield return NextUpdate.NextFrame;
				}
			}
			yield break;
		}

		private IEnumerator<NextUpdate> RefreshIdle(Params idleParams, PlayingAction action)
		{
			if (this.IdleAbilityDef.DisablingStatuses.Any((StatusDef x) => this.TacticalActor.HasStatus(x)))
			{
				yield break;
			}
			// While a shield is deployed, the actor only turns to the deploy direction; no pose is
			// applied.
			ShieldDeployedStatus status = this.TacticalActor.Status.GetStatus<ShieldDeployedStatus>();
			if (status != null)
			{
				if (!Utl.Equals(status.DeployDirection, this.TacticalActor.transform.forward, 0.0001f))
				{
					yield return Timing.Call(this.TacticalActor.TacticalNav.Face(status.DeployDirection, idleParams.Instant), null);
				}
				yield break;
			}
			TacticalAbilityTarget tacticalAbilityTarget = idleParams.CoverPose.HasValue ? idleParams.CoverPose.Value.LookAtTarget : null;
			// True when there is no target; a dead look-at target discards the requested pose in
			// favour of the best pose at the current position.
			bool isAlive = tacticalAbilityTarget == null || tacticalAbilityTarget.Actor == null || tacticalAbilityTarget.Actor.IsAlive;
			CoverPose activeCoverPose;
			if (idleParams.CoverPose != null && isAlive)
			{
				activeCoverPose = idleParams.CoverPose.Value;
			}
			else
			{
				activeCoverPose = this.TacticalActor.TacticalPerception.GetBestIdleCoverPoseAt(this.TacticalActor.Pos, true);
			}
			// An actor in overwatch without cover keeps its current stance.
			if (activeCoverPose.CoverInfo.CoverType == CoverType.None && this.TacticalActor.Status.GetStatus<OverwatchStatus>() != null)
			{
				yield break;
			}
			// AI actors with a look-at target fall through to the non-peek branch instead of
			// peeking.
			bool requestedAiFallback = this.TacticalActor.IsControlledByAI && activeCoverPose.LookAtTarget != null && !idleParams.Instant;
			if (requestedAiFallback)
			{
				Debug.LogError(string.Format("AI Controlled actor {0} is trying to enter peek animation sequence, which is not intended! Will not peek as fallback...", this.TacticalActor), this.TacticalActor);
			}
			if (activeCoverPose.LookAtTarget != null && !idleParams.Instant && !requestedAiFallback)
			{
				this.PeekPose = IdleAbility.CalculatePeekPose(activeCoverPose);
				yield return Timing.Call(this.DoAimOrPeek(activeCoverPose, this.PeekPose, action), null);
			}
			else
			{
				this.PeekPose = IdleAbility.Peek.None;
				PathProcessorUtils.SetNullNavParams(this.TacticalActor.Animator);
				this.SetIdleParams(activeCoverPose);
				this.TrySetupAimIK(activeCoverPose);
				// Turning happens only for cover users, or when FaceClosestTarget is set and there
				// is a target; a 1E-05 tolerance avoids turning when already aligned.
				if (this.TacticalActor.TacticalPerception.UsesCovers || (this.IdleAbilityDef.FaceClosestTarget && activeCoverPose.LookAtTarget != null))
				{
					if (!Utl.Equals(activeCoverPose.FaceDir, this.TacticalActor.transform.forward, 1E-05f))
					{
						if (activeCoverPose.FaceDir.sqrMagnitude < 1E-05f)
						{
							Debug.LogError(string.Format("Zero facing dir vector in the Idle ability of {0} for pose {1}.", this.TacticalActor, activeCoverPose));
						}
						Vector3 surfaceNormal = Vector3.zero;
						bool surfaceFacing = this.TacticalActor.TacticalNav.TacticalNavDef.SurfaceFacing;
						if (surfaceFacing)
						{
							float heightOffset;
							surfaceNormal = this.TacticalActor.Map.GetAverageNavNormalInArea(this.TacticalActor.Pos, this.TacticalActor.TacticalNav.AgentNavSettings.AgentRadius, this.TacticalActor.TacticalNav.NavAreas, out heightOffset);
							this.TacticalActor.SetModelYOffset(heightOffset);
						}
						Vector3 facingDir = surfaceFacing ? Utl.Get3dDirectionForSurface(activeCoverPose.FaceDir, surfaceNormal) : activeCoverPose.FaceDir;
						yield return Timing.Call(this.TacticalActor.TacticalNav.FaceIn3d(facingDir, surfaceFacing, idleParams.Instant, surfaceNormal), null);
					}
				}
			}
			if (idleParams.StartIdleAnimOnRandomTime)
			{
				if (!idleParams.Instant)
				{
					yield return NextUpdate.Seconds(1f);
				}
				// The position picks a slot from 0 to 4, jittered by up to one and scaled by 6.
				// For example, x+z = 12.7 gives 12 % 5 = 2, so the value lies between 2/6 and 3/6,
				// which desyncs neighbouring actors.
				float value = 0f + ((int)(this.TacticalActor.Pos.x + this.TacticalActor.Pos.z) % 5);
				value += UnityEngine.Random.Range(0f, 1f);
				value /= 6f;
				this.TacticalActor.Animator.Play(0, -1, value);
			}
			yield break;
		}

		public static IdleAbility.Peek CalculatePeekPose(CoverPose coverPose)
		{
			// Right when the cover direction points to the facing's right. For example,
			// FaceDirRight (1,0,0) and CoverDir (0.6,0,0.8) give a dot of 0.6, so Right; a dot of
			// exactly 0 gives Left.
			if (!coverPose.WillStepout)
			{
				return IdleAbility.Peek.None;
			}
			if (Vector3.Dot(coverPose.FaceDirRight, coverPose.CoverDir) > 0f)
			{
				return IdleAbility.Peek.Right;
			}
			return IdleAbility.Peek.Left;
		}

		private IdleClipsVariations _idleVariations;

		/// <summary>
		/// Shared by DoAimOrPeek, StopAimingCrt and the equipment handler.
		/// </summary>
		private IUpdateable _aimCrt;

		private IdleAbility.Params _pendingParams;

		/// <summary>
		/// Aim point of the last completed aim, compared in DoAimOrPeek.
		/// </summary>
		private Transform _lastAimTarget;
	}
}
