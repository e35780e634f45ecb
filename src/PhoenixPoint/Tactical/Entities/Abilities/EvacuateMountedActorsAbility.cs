/*
 * Evacuates a vehicle and everyone mounted in it from the mission through an exit zone. The
 * ability is available only when an unlocked exit zone containing the vehicle's position accepts
 * it, and every passenger carries the exit-mission ability named by the definition. Activation
 * unmounts each passenger and hides it in that zone through its own exit-mission ability. The
 * vehicle then gets the evacuated status, is mounted into the zone and is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Entities.Statuses;
using Base.Defs;
using Base.Entities.Abilities;
using PhoenixPoint.Tactical.Levels.ActorDeployment;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class EvacuateMountedActorsAbility : TacticalAbility
    {
        public EvacuateMountedActorsAbilityDef EvacuateMountedActorsAbilityDef
        {
            get
            {
                return this.Def<EvacuateMountedActorsAbilityDef>();
            }
        }

        public override bool HasValidTargets
        {
            get
            {
                return !this.HasPassengerThatCantEscape() && this.GetZonesContainingActor().Any<TacticalExitZone>((TacticalExitZone x) => x.CanEvacuateActor(this.TacticalActor));
            }
        }

        public override bool ShouldDisplay
        {
            get
            {
                return this.HasValidTargets;
            }
        }

        private List<TacticalActorBase> Passengers
        {
            get
            {
                return this.TacticalActor.Vehicle?.Passengers;
            }
        }

        private IEnumerable<TacticalExitZone> GetZonesContainingActor()
        {
            return from z in this.TacticalActor.Map.GetActors<TacticalExitZone>(null)
                   where !z.IsLocked()
                   where z.BoxCollider.bounds.Contains(this.TacticalActor.Pos)
                   select z;
        }

        private bool HasPassengerThatCantEscape()
        {
            // Returns true at the first passenger lacking the exit-mission ability, since Activate
            // calls that ability on every passenger.
            foreach (TacticalActorBase tacticalActorBase in this.Passengers)
            {
                if (tacticalActorBase.GetAbilityWithDef<ExitMissionAbility>(this.EvacuateMountedActorsAbilityDef.ExitMissionAbility) == null)
                {
                    return true;
                }
            }
            return false;
        }

        public void HideInExitZone(TacticalExitZone exitZone)
        {
            // Clears every status before adding the evacuated one, then mounts the vehicle into
            // the zone's VehicleComponent, force-hides its view and disables its animator.
            this.TacticalActor.Status.UnapplyAllStatuses();
            this.TacticalActor.Status.ApplyStatus(this.EvacuateMountedActorsAbilityDef.ExitMissionAbility.EvacuatedStatusDef, null, null);
            exitZone.GetComponent<VehicleComponent>().ApplyMountedStatus(this.TacticalActor);
            this.TacticalActor.TacticalActorView.RequestForceHidden();
            this.TacticalActor.Animator.enabled = false;
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            // The loop runs over a copy of the passenger list rather than the list that unmounting
            // works on.
            TacticalActorBase[] passengers = this.Passengers.ToArray();
            // One zone serves all passengers and the vehicle: the first unlocked zone containing
            // the vehicle that accepts it.
            TacticalExitZone tacticalExitZone = this.GetZonesContainingActor().FirstOrDefault((TacticalExitZone x) => x.CanEvacuateActor(this.TacticalActor));
            foreach (TacticalActorBase tacticalActorBase in passengers)
            {
                this.TacticalActor.Vehicle.UnapplyMountedStatus(tacticalActorBase);
                tacticalActorBase.GetAbilityWithDef<ExitMissionAbility>(this.EvacuateMountedActorsAbilityDef.ExitMissionAbility).HideActorInExitZone(tacticalExitZone);
            }
            this.HideInExitZone(tacticalExitZone);
        }
    }
}
