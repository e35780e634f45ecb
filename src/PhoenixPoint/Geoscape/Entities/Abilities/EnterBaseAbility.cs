/*
 * Opens the base layout view for a site that carries a GeoPhoenixBase component. The view opens
 * only when the viewer faction can see and has inspected the site, and the site is a functioning
 * Phoenix base.
 */
using Base.Entities.Abilities;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

public class EnterBaseAbility : GeoAbility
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
		// GeoActor is cast to GeoSite without a check, so an actor of any other type throws
		// InvalidCastException.
		GeoPhoenixBase phoenixBase = ((GeoSite)GeoActor).GetComponent<GeoPhoenixBase>();
		GeoActor.GeoLevel.View.ToBaseLayoutState(phoenixBase);
	}

	private bool CheckIsValidTarget()
	{
		GeoSite geoSite = (GeoSite)GeoActor;
		// All four conditions must hold before the inspected flag for the viewer faction decides
		// the result.
		if (geoSite.GetComponent<GeoPhoenixBase>() != null && geoSite.GetVisible(geoSite.GeoLevel.ViewerFaction) && geoSite.State == GeoSiteState.Functioning && geoSite.Type == GeoSiteType.PhoenixBase)
		{
			return geoSite.GetInspected(geoSite.GeoLevel.ViewerFaction);
		}
		return false;
	}
}
