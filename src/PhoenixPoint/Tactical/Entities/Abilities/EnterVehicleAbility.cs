/*
 * Moves a soldier into a vehicle as an animated action. Targets are the base targets whose vehicle
 * accepts entry from the source position, and the ability displays only while the actor is
 * unmounted and has such a target. On activation the coroutine opens the vehicle's door if it has
 * one and turns off the actor's nav obstacle. It then walks the actor to the vehicle's mount
 * socket unless the definition asks for instant navigation. Finally it applies the mounted status,
 * hides the passenger if the vehicle hides passengers, and fires BreakLoop on the door.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class EnterVehicleAbility : TacticalAbility
    {
        public EnterVehicleAbilityDef EnterVehicleAbilityDef
        {
            get
            {
                return this.Def<EnterVehicleAbilityDef>();
            }
        }

        public override bool HasValidTargets
        {
            get
            {
                // Checks for targets from the actor's current position, not a planned one.
                return this.GetTargetsAt(this.TacticalActor.Pos).Any<TacticalAbilityTarget>();
            }
        }

        public override bool ShouldDisplay
        {
            get
            {
                return !this.TacticalActor.IsMounted && this.HasValidTargets && base.ShouldDisplay;
            }
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            base.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.EnterVehicleCrt), parameter);
        }

        private bool CanDoAnimatedMount()
        {
            return AnimatedMountProcessor.IsValid(this.TacticalActor);
        }

        /// <summary>
        /// Builds settings for a straight two-point path from the actor to the mount socket, run by
        /// an AnimatedMountProcessor; it returns false with null settings when the processor
        /// reports the actor can't use it.
        /// </summary>
        private bool GetAnimatedMountNavParams(TacticalActor vehicleActor, out NavigationSettings settings)
        {
            if (this.CanDoAnimatedMount())
            {
                AnimatedMountProcessor mountProcessor = new AnimatedMountProcessor(vehicleActor.Vehicle.MountSocket);
                Vector3 start = this.TacticalActor.Pos;
                Vector3 end = vehicleActor.Vehicle.MountSocket.position;
                // The move costs no action points, skips carving the nav mesh at its end and does
                // not snap to the grid; both overwatch flags are set after this block.
                settings = new NavigationSettings
                {
                    CostsAPToActor = false,
                    UpdateNavigationPerceptionRange = false,
                    SkipUncarveOnStart = false,
                    SkipCarveOnEnd = true,
                    SnapToGridOnFinish = false
                };
                settings.SetPathProcessors(new TacticalPathProcessor[]
                {
                    mountProcessor
                });
                settings.OverridePath = new List<Vector3>
                {
                    start,
                    end
                };
                settings.TriggerOverwatch = true;
                settings.WaitForBeingOverwatchTarget = true;
                return true;
            }
            settings = null;
            return false;
        }

        private IEnumerator<NextUpdate> NavigateInside(TacticalActor vehicleActor)
        {
            NavigationSettings navSettings;
            Vector3 finalTargetExit;
            // Without an animated mount, the fallback path runs through a midpoint in front of the
            // vehicle's entrance and is driven by a sprint processor that stops at the
            // destination.
            if (!this.GetAnimatedMountNavParams(vehicleActor, out navSettings))
            {
                Vector3 start = this.TacticalActor.Pos;
                Vector3 mid = this.GetEntranceMidPoint(vehicleActor);
                Vector3 end = vehicleActor.Vehicle.MountSocket.position;
                SprintPathProcessor sprintPath = new SprintPathProcessor(StopReason.DestinationReached);
                navSettings = new NavigationSettings
                {
                    CostsAPToActor = false,
                    UpdateNavigationPerceptionRange = false,
                    SkipUncarveOnStart = false,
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
                navSettings.TriggerOverwatch = true;
                navSettings.WaitForBeingOverwatchTarget = true;
                this.TacticalActor.TacticalNav.Navigate(end, navSettings);
            }
            // Both branches then navigate to the last point of the override path, which is the
            // mount socket, and wait until navigation finishes.
            finalTargetExit = navSettings.OverridePath[navSettings.OverridePath.Count - 1];
            this.TacticalActor.TacticalNav.Navigate(finalTargetExit, navSettings);
            yield return this.Timing.Call(this.TacticalActor.TacticalNav.WaitUntilFinished(), null);
            yield break;
        }

        /// <summary>
        /// Returns the point the fallback path passes before the socket. It uses the named entrance
        /// hot transform if the vehicle definition gives one, otherwise a point along the vehicle's
        /// local negative Z. Example: a vehicle agent radius of 0.5 plus the 0.3 clearance gives
        /// local (0, 0, -0.8).
        /// </summary>
        private Vector3 GetEntranceMidPoint(TacticalActor vehicleActor)
        {
            if (Global.IsNullOrEmpty(vehicleActor.Vehicle.VehicleComponentDef.EntranceMidPoint))
            {
                float radius = vehicleActor.TacticalNav.AgentNavSettings.AgentRadius;
                return vehicleActor.transform.TransformPoint(new Vector3(0f, 0f, -(radius + EnterVehicleAbility.EntryClearance)));
            }
            return vehicleActor.AddonsManager.RigHotTransforms.GetHotTransform(vehicleActor.Vehicle.VehicleComponentDef.EntranceMidPoint).position;
        }

        public IEnumerator<NextUpdate> EnterVehicleCrt(TacticalAbilityTarget abilityTarget)
        {
            TacticalActor vehicleActor = (TacticalActor)abilityTarget.Actor;
            if (vehicleActor.Vehicle == null)
            {
                Debug.LogError($"{this.TacticalActorBase} trying to enter vehicle {vehicleActor}, but it seems it is not a vehicle.", this.TacticalActorBase);
            }
            // Triggers OpenDoor, then waits for the OpenedDoor animation event, with a limit of
            // 10, before the actor moves.
            if (vehicleActor.Vehicle.VehicleComponentDef.HasDoor)
            {
                vehicleActor.Animator.SetTrigger("OpenDoor");
                yield return vehicleActor.Timing.Call(vehicleActor.AnimEvents.WaitForEvent("OpenedDoor", 10f), null);
            }
            TacticalNavigationComponent tacticalNav = TacticalActor.TacticalNav;
            // The actor's own nav obstacle is turned off before it moves, and only if it is
            // currently enabled.
            if (tacticalNav.NavObstacle.GetEnabled())
            {
                yield return this.Timing.Call(tacticalNav.NavObstacleEnable(false), null);
            }
            if (!this.EnterVehicleAbilityDef.InstantNavigation)
            {
                yield return this.Timing.Call(this.NavigateInside(vehicleActor), null);
            }
            // Mounting comes after the walk, so the actor is mounted only once it has reached the
            // socket, or right away with instant navigation.
            vehicleActor.Vehicle.ApplyMountedStatus(this.TacticalActor);
            if (vehicleActor.Vehicle.VehicleComponentDef.PassengersHidden)
            {
                this.TacticalActor.TacticalActorView.RequestForceHidden();
            }
            if (vehicleActor.Vehicle.VehicleComponentDef.HasDoor)
            {
                // Fires BreakLoop on the vehicle animator after mounting, pairing with the
                // OpenDoor trigger above.
                vehicleActor.Animator.SetTrigger("BreakLoop");
            }
            yield break;
        }

        /// <summary>
        /// Entry point for the action system: the playing action's parameter must be a
        /// TacticalAbilityTarget whose actor is the vehicle.
        /// </summary>
        private IEnumerator<NextUpdate> EnterVehicleCrt(PlayingAction action)
        {
            yield return this.TacticalActor.Timing.Call(this.EnterVehicleCrt((TacticalAbilityTarget)action.Param), null);
            yield break;
        }

        public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            TacticalActor tacSourceActor = sourceActor as TacticalActor;
            if (tacSourceActor== null)
            {
                throw new InvalidOperationException("EnterVehicleAbility works only with TacticalActor");
            }
            IEnumerable<TacticalAbilityTarget> defaultTargets = this.GetDefaultTargets(targetData, tacSourceActor, sourcePosition);
            foreach (TacticalAbilityTarget tacticalAbilityTarget in defaultTargets)
            {
                // A target passes only if its actor has a vehicle component and that vehicle's
                // CanEnter accepts the source actor at the source position; a missing vehicle
                // counts as false.
                if (tacticalAbilityTarget.Actor.Vehicle?.CanEnter(sourcePosition, tacSourceActor) ?? false)
                {
                    yield return tacticalAbilityTarget;
                }
            }
            yield break;
        }

        /// <summary>
        /// Extra distance added to the vehicle's agent radius when placing the fallback entrance
        /// midpoint.
        /// </summary>
        private static readonly float EntryClearance = 0.3f;
    }
}
