/*
 * Lets a vehicle with crew aboard start exploring the site it is at, provided the owner has not
 * inspected that site and the site needs exploration time. HasValidTargets comes from
 * CheckIsValidTarget. An empty vehicle is reported as NoSoldiersInVehicle before the default check
 * runs.
 */
using System.Linq;
using Base.Core;
using Base.Entities.Abilities;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

public class ExploreSiteAbility : GeoAbility
{
	public EnterBaseAbilityDef EnterBaseAbilityDef
	{
		get
		{
			return (EnterBaseAbilityDef)BaseDef;
		}
	}

	public override bool HasValidTargets => CheckIsValidTarget();

	public override void Activate(object parameter = null)
	{
		base.Activate(parameter);
		GeoVehicle geoVehicle = (GeoVehicle)GeoActor;
		// If an exploration is already under way, activating again does not restart it.
		if (!geoVehicle.IsExploringSite)
		{
			geoVehicle.StartExploringCurrentSite();
		}
	}

	private bool CheckIsValidTarget()
	{
		GeoVehicle geoVehicle = (GeoVehicle)GeoActor;
		if (geoVehicle.CurrentSite == null)
		{
			return false;
		}
		if (geoVehicle.Characters.Count() == 0)
		{
			return false;
		}
		// A site counts only while it is uninspected by the vehicle's owner and its
		// ExplorationTime is above zero.
		if (!geoVehicle.CurrentSite.GetInspected(geoVehicle.Owner) && geoVehicle.CurrentSite.ExplorationTime > (TimeUnit)0f)
		{
			return true;
		}
		return false;
	}

	protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
	{
		if (((GeoVehicle)GeoActor).Characters.Count() == 0)
		{
			return AbilityDisabledState.NoSoldiersInVehicle;
		}
		return GetDisabledStateDefaults(filter);
	}
}
