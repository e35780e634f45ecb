/*
 * Moves a mounted actor out of its vehicle to a chosen ground position. Targets are the base
 * targets measured from the vehicle's position, kept only if the mount allows exiting there and
 * the actor can stand there. The coroutine opens the door if there is one, stops the actor
 * following the vehicle and unhides it when passengers are hidden. It then sprints the actor from
 * the mount socket through a point behind the vehicle to the target, or places it there directly
 * with instant navigation. Last, it removes the mounted status, re-enables the nav obstacle and
 * ends the door loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Levels.Nav;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class ExitVehicleAbility : TacticalAbility
	{
		public ExitVehicleAbilityDef ExitVehicleAbilityDef
		{
			get
			{
				return this.Def<ExitVehicleAbilityDef>();
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return this.GetTargetsAt(this.TacticalActor.Pos).Any<TacticalAbilityTarget>();
			}
		}

		public override bool ShouldDisplay
		{
			get
			{
				return this.TacticalActor.IsMounted && base.ShouldDisplay;
			}
		}

		public MountedStatus MountedStatus
		{
			get
			{
				return this.TacticalActor.Status.GetStatus<MountedStatus>();
			}
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			base.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.ExitVehicleCrt), parameter);
		}

		protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
		{
			// Being off the map is ignored as a disabling reason, while not being mounted disables
			// the ability unless the caller's filter ignores that state.
			IgnoredAbilityDisabledStatesFilter offMapFilter = new IgnoredAbilityDisabledStatesFilter(filter, new AbilityDisabledState[]
			{
				AbilityDisabledState.OffMap
			});
			if (!this.TacticalActor.IsMounted && !filter.IsStateIgnored(AbilityDisabledState.NotMounted))
			{
				return AbilityDisabledState.NotMounted;
			}
			return base.GetDisabledStateInternal(offMapFilter);
		}

		private IEnumerator<NextUpdate> NavigateOutside(TacticalActor vehicleActor, Vector3 targetPos)
		{
			float radius = vehicleActor.TacticalNav.AgentNavSettings.AgentRadius;
			Vector3 start = vehicleActor.Vehicle.MountSocket.position;
			Vector3 mid = vehicleActor.transform.TransformPoint(new Vector3(0f, 0f, -(radius + ExitVehicleAbility.EntryClearance)));
			Vector3 end = targetPos;
			// The actor is first placed at the mount socket facing world +Z, so the path starts
			// inside the vehicle; unlike the entry path, SkipUncarveOnStart is set here.
			this.TacticalActor.SetPosition(start);
			this.TacticalActor.SetForward(new Vector3(0f, 0f, 1f));
			SprintPathProcessor sprintPath = new SprintPathProcessor(StopReason.DestinationReached);
			NavigationSettings navSettings = new NavigationSettings
			{
				CostsAPToActor = false,
				UpdateNavigationPerceptionRange = false,
				SkipUncarveOnStart = true,
				SkipCarveOnEnd = true,
				SnapToGridOnFinish = false
			};
			navSettings.SetPathProcessors(new TacticalPathProcessor[]
			{
				sprintPath
			});
			navSettings.OverridePath = new List<Vector3>
			{
				start,
				mid,
				end
			};
			navSettings.WaitForBeingOverwatchTarget = false;
			this.TacticalActor.TacticalNav.Navigate(end, navSettings);
			yield return this.Timing.Call(this.TacticalActor.TacticalNav.WaitUntilFinished(), null);
			yield break;
		}

		public IEnumerator<NextUpdate> ExitVehicleCrt(TacticalAbilityTarget abilityTarget)
		{
			// Read from the mounted status, which must still be applied at this point; it is
			// removed only after the move out.
			TacticalActor vehicleActor = this.MountedStatus.VehicleActorBase as TacticalActor;
			VehicleComponent vehicle = vehicleActor.Vehicle;
			if (vehicle.VehicleComponentDef.HasDoor)
			{
				vehicleActor.Animator.SetTrigger("OpenDoor");
				yield return vehicleActor.Timing.Call(vehicleActor.AnimEvents.WaitForEvent("OpenedDoor", 10f), null);
			}
			this.MountedStatus.StopFollowVehicle();
			if (vehicle.VehicleComponentDef.PassengersHidden)
			{
				this.TacticalActor.TacticalActorView.ClearForceHidden();
			}
			if (!this.ExitVehicleAbilityDef.InstantNavigation)
			{
				yield return this.Timing.Call(this.NavigateOutside(vehicleActor, abilityTarget.PositionToApply), null);
			}
			else
			{
				this.TacticalActor.SetPosition(abilityTarget.PositionToApply);
			}
			this.TacticalActor.Status.UnapplyStatus(this.MountedStatus);
			// The nav obstacle is re-enabled only after the mounted status is gone.
			yield return this.Timing.Call(this.TacticalActor.TacticalNav.NavObstacleEnable(true), null);
			if (vehicle.VehicleComponentDef.HasDoor)
			{
				vehicleActor.Animator.SetTrigger("BreakLoop");
			}
			yield break;
		}

		private IEnumerator<NextUpdate> ExitVehicleCrt(PlayingAction action)
		{
			// A null action parameter falls back to the first target from the actor's current
			// position; First throws if there is none.
			TacticalAbilityTarget abilityTarget = (TacticalAbilityTarget)action.Param ?? this.GetTargetsAt(this.TacticalActor.Pos).First<TacticalAbilityTarget>();
			yield return this.TacticalActor.Timing.Call(this.ExitVehicleCrt(abilityTarget), null);
			yield break;
		}

		public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			TacticalActor tacSourceActor = sourceActor as TacticalActor;
			if (tacSourceActor == null)
			{
				throw new InvalidOperationException("EnterVehicleAbility works only with TacticalActor");
			}
			// Targets are gathered around the position of the actor's mount, not around the actor.
			IEnumerable<TacticalAbilityTarget> defaultTargets = this.GetDefaultTargets(targetData, sourceActor, sourceActor.Mount.Actor.Pos);
			foreach (TacticalAbilityTarget tacticalAbilityTarget in defaultTargets)
			{
				if (sourceActor.Mount.CanExit(tacticalAbilityTarget.PositionToApply, tacSourceActor))
				{
					if (tacSourceActor.TacticalPerception.CanStandAt(tacticalAbilityTarget.PositionToApply, null))
					{
						yield return tacticalAbilityTarget;
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Extra distance beyond the vehicle's agent radius for the midpoint that the exit path
		/// passes.
		/// </summary>
		private static readonly float EntryClearance = 0.3f;
	}
}
