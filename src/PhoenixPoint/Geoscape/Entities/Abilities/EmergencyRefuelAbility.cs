/*
 * Lets a vehicle that is stopped and not at full range pay the def's Cost to refill its range at
 * once. GetDisabledStateInternal and GetTargets test the same three conditions: range below
 * maximum, cost affordable, and not travelling. GetDisabledStateInternal also names which
 * condition failed. Activate refills the vehicle and then takes the cost from the owner's wallet.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

public class EmergencyRefuelAbility : GeoAbility
{
	public EmergencyRefuelAbilityDef EmergencyRefuelAbilityDef
	{
		get
		{
			return (EmergencyRefuelAbilityDef)BaseDef;
		}
	}

	public override bool HasValidTargets => GetTargets().Any();

	protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
	{
		if (GeoActor is GeoVehicle)
		{
			GeoVehicle geoVehicle = (GeoVehicle)GeoActor;
			// The checks run in a fixed order, so a full tank is reported before a shortage of
			// resources, and a shortage before travelling.
			if (geoVehicle.RangeRemaining == geoVehicle.Stats.MaximumRange)
			{
				return AbilityDisabledState.VehicleFuelFull;
			}
			if (!geoVehicle.Owner.Wallet.HasResources(EmergencyRefuelAbilityDef.Cost))
			{
				return AbilityDisabledState.NotEnoughBuildResourcesEmergencyRefuel;
			}
			if (geoVehicle.Travelling)
			{
				return AbilityDisabledState.CantEmergencyRefuelWhileTravelling;
			}
		}
		return GetDisabledStateDefaults(filter);
	}

	public override IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData, GeoActor sourceActor, Vector3 sourcePosition)
	{
		if (sourceActor is GeoVehicle)
		{
			GeoVehicle geoVehicle = sourceActor as GeoVehicle;
			// Mirrors the three disabled-state checks; when any of them fails, no target is
			// yielded and HasValidTargets becomes false.
			if (geoVehicle.RangeRemaining < geoVehicle.Stats.MaximumRange && geoVehicle.Owner.Wallet.HasResources(EmergencyRefuelAbilityDef.Cost) && !geoVehicle.Travelling)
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
		if (defaultTarget.Actor is GeoVehicle)
		{
			GeoVehicle geoVehicle = defaultTarget.Actor as GeoVehicle;
			// Affordability is checked in GetTargets and GetDisabledStateInternal, not here; the
			// cost is taken right after the refill.
			geoVehicle.Refill();
			geoVehicle.Owner.Wallet.Take(EmergencyRefuelAbilityDef.Cost, OperationReason.Purchase);
		}
	}
}
