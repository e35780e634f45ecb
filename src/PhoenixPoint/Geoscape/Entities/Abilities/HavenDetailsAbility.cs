/*
 * Opens a detail view for a site. A site with a GeoHaven component opens the haven details view,
 * otherwise a site with a GeoPhoenixBase component opens the base layout. CheckIsValidTarget
 * applies the matching rules per branch. Havens must be visible to and inspected by the viewer
 * faction, functioning, and of type Haven, and they also need the haven details functionality
 * unlocked in the view. Bases use the same visibility, inspection and functioning tests as
 * EnterBaseAbility.
 */
using Base.Entities.Abilities;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

public class HavenDetailsAbility : GeoAbility
{
	public HavenDetailsAbilityDef HavenDetailsAbilityDef
	{
		get
		{
			return (HavenDetailsAbilityDef)BaseDef;
		}
	}

	public override bool HasValidTargets => CheckIsValidTarget();

	public override void Activate(object parameter = null)
	{
		base.Activate(parameter);
		GeoSite geoSite = (GeoSite)GeoActor;
		// The haven component is checked first, so a site that has both components goes to the
		// haven view; a site with neither does nothing.
		if (geoSite.GetComponent<GeoHaven>() != null)
		{
			GeoActor.GeoLevel.View.ToHavenDetailState((GeoSite)GeoActor);
		}
		else if (geoSite.GetComponent<GeoPhoenixBase>() != null)
		{
			GeoPhoenixBase phoenixBase = geoSite.GetComponent<GeoPhoenixBase>();
			GeoActor.GeoLevel.View.ToBaseLayoutState(phoenixBase);
		}
	}

	private bool CheckIsValidTarget()
	{
		GeoSite geoSite = (GeoSite)GeoActor;
		// This branch returns without reaching the base check, so a haven site never qualifies
		// through the base rules.
		if (geoSite.GetComponent<GeoHaven>() != null)
		{
			if (geoSite.GetVisible(geoSite.GeoLevel.ViewerFaction) && geoSite.State == GeoSiteState.Functioning && geoSite.Type == GeoSiteType.Haven && geoSite.GetInspected(geoSite.GeoLevel.ViewerFaction))
			{
				return geoSite.GeoLevel.View.HavenDetailsFunctionalityUnlocked;
			}
			return false;
		}
		if (geoSite.GetComponent<GeoPhoenixBase>() != null && geoSite.GetVisible(geoSite.GeoLevel.ViewerFaction) && geoSite.State == GeoSiteState.Functioning && geoSite.Type == GeoSiteType.PhoenixBase)
		{
			return geoSite.GetInspected(geoSite.GeoLevel.ViewerFaction);
		}
		return false;
	}
}
