/*
 * Lets a stopped vehicle that still has maintenance points pay for a timed repair. The repair
 * brings it to a set share of its maximum maintenance points. GetTargets and
 * GetDisabledStateInternal apply the same three requirements, but every failure is reported as the
 * generic RequirementsNotMet. Activate schedules the repair and charges the owner only when the
 * vehicle accepts the schedule. When the analytics client is enabled, the spent resources are also
 * reported to it.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

public class EmergencyRepairAbility : GeoAbility
{
	public EmergencyRepairAbilityDef EmergencyRepairAbilityDef
	{
		get
		{
			return (EmergencyRepairAbilityDef)BaseDef;
		}
	}

	public override bool HasValidTargets => GetTargets().Any();

	protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
	{
		if (GeoActor is GeoVehicle)
		{
			GeoVehicle geoVehicle = (GeoVehicle)GeoActor;
			if (geoVehicle.Travelling)
			{
				return AbilityDisabledState.RequirementsNotMet;
			}
			// A vehicle at zero or fewer maintenance points cannot use this ability.
			if (geoVehicle.Stats.MaintenancePoints <= 0f)
			{
				return AbilityDisabledState.RequirementsNotMet;
			}
			if (!geoVehicle.Owner.Wallet.HasResources(EmergencyRepairAbilityDef.Cost))
			{
				return AbilityDisabledState.RequirementsNotMet;
			}
		}
		return GetDisabledStateDefaults(filter);
	}

	public override IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData, GeoActor sourceActor, Vector3 sourcePosition)
	{
		if (sourceActor is GeoVehicle)
		{
			GeoVehicle geoVehicle = sourceActor as GeoVehicle;
			if (geoVehicle.Stats.MaintenancePoints > 0f && geoVehicle.Owner.Wallet.HasResources(EmergencyRepairAbilityDef.Cost) && !geoVehicle.Travelling)
			{
				yield return new GeoAbilityTarget
				{
					Actor = sourceActor,
					GameObject = ((Component)sourceActor).gameObject,
					Position = sourceActor.WorldPosition
				};
			}
		}
	}

	public override void Activate(object parameter = null)
	{
		base.Activate(parameter);
		GeoAbilityTarget defaultTarget = GetDefaultTarget(parameter);
		if (!(defaultTarget.Actor is GeoVehicle))
		{
			return;
		}
		GeoVehicle geoVehicle = defaultTarget.Actor as GeoVehicle;
		// The target value is a percentage of the maximum, not of the current points; for example,
		// a maximum of 200 at the default 50 gives 100.
		float afterMP = geoVehicle.Stats.MaxMaintenancePoints * (EmergencyRepairAbilityDef.AfterRepairMPointsPerc / 100f);
		// The def's whole hours are converted to a TimeUnit; if ScheduleRepair returns false,
		// nothing is charged or reported.
		if (geoVehicle.ScheduleRepair(TimeUnit.FromHours(EmergencyRepairAbilityDef.TimeInHours), afterMP))
		{
			geoVehicle.Owner.Wallet.Take(EmergencyRepairAbilityDef.Cost, OperationReason.Purchase);
			AmplitudeWebClient instance = AmplitudeWebClient.Instance;
			if (instance.Enabled)
			{
				instance.OnResourcesTaken(EmergencyRepairAbilityDef.Cost, "Repair");
			}
		}
	}
}
