/*
 * Removes a single actor from the mission by evacuating it through an exit zone. It is offered
 * only while an unlocked exit zone whose box collider contains the actor accepts it. Activation
 * takes the first such zone, clears all the actor's statuses, applies the evacuated status and
 * mounts the actor into the zone's VehicleComponent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class ExitMissionAbility : TacticalAbility
	{
		public ExitMissionAbilityDef ExitMissionAbilityDef
		{
			get
			{
				return this.Def<ExitMissionAbilityDef>();
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return this.GetZonesContainingActor().Any((x) => x.CanEvacuateActor(this.TacticalActor));
			}
		}

		public override bool ShouldDisplay
		{
			get
			{
				return this.HasValidTargets;
			}
		}

		private IEnumerable<TacticalExitZone> GetZonesContainingActor()
		{
			return from z in this.TacticalActor.Map.GetActors<TacticalExitZone>(null)
				where !z.IsLocked()
				where z.BoxCollider.bounds.Contains(this.TacticalActor.Pos)
				select z;
		}

		/// <summary>
		/// Also called by the vehicle evacuation for each passenger, using the zone that evacuation
		/// chose.
		/// </summary>
		public void HideActorInExitZone(TacticalExitZone exitZone)
		{
			this.TacticalActor.Status.UnapplyAllStatuses();
			this.TacticalActor.Status.ApplyStatus(this.ExitMissionAbilityDef.EvacuatedStatusDef, null, null);
			exitZone.GetComponent<VehicleComponent>().ApplyMountedStatus(this.TacticalActor);
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			TacticalExitZone exitZone = (from x in this.GetZonesContainingActor()
			where x.CanEvacuateActor(this.TacticalActor)
			select x).FirstOrDefault<TacticalExitZone>();
			this.HideActorInExitZone(exitZone);
		}
	}
}
