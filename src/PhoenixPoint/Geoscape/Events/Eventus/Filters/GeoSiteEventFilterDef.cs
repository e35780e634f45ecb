/*
 * Filter for site events: the context's site must have a matching encounter ID and, optionally, be
 * visited by a given faction, then pass the site checks in IsValidEventForSite.
 * GeoscapeEventDef.CanBeAssignedToSite also calls that method without a context.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Eventus.Filters
{
	[DontCreateDefaultDefInstance]
	public class GeoSiteEventFilterDef : BaseEventFilterDef
	{
		public GeoFactionDef OwnedBy;
		public GeoSiteType SiteType;
		public bool HaveNoActiveMission;
		public bool FunctioningSiteOnly;
		public GeoFactionDef VisitingFaction;
		public string EventID;
		public override bool ShouldPlayEvent(BaseEventContext context)
		{
			if (!(context is GeoscapeEventContext geoscapeEventContext) || geoscapeEventContext.Site == null)
			{
				return false;
			}
			// EventID is always compared, unlike the optional checks that follow.
			if (geoscapeEventContext.Site.EncounterID != EventID)
			{
				return false;
			}
			if (VisitingFaction != null)
			{
				if (geoscapeEventContext.TriggeringFaction.Def != VisitingFaction)
				{
					return false;
				}
			}
			return IsValidEventForSite(geoscapeEventContext.Site);
		}

		/// <summary>
		/// Each check is skipped at its default: a null OwnedBy, a zero SiteType, or a false flag.
		/// </summary>
		public bool IsValidEventForSite(GeoSite site)
		{
			if (OwnedBy != null && OwnedBy != site.Owner.Def)
			{
				return false;
			}
			if (SiteType != 0 && site.Type != SiteType)
			{
				return false;
			}
			if (HaveNoActiveMission && site.ActiveMission != null)
			{
				return false;
			}
			if (FunctioningSiteOnly && site.State != GeoSiteState.Functioning)
			{
				return false;
			}
			return true;
		}
	}
}
