/*
 * Event condition on a site's tags and on whether it is in the mist.
 */
using Base.Defs;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Conditions
{
	[DontCreateDefaultDefInstance]
	public class SiteConditionDef : GeoEventVariationConditionDef
	{
		public string SiteTag;
		public BooleanCondition IsInMist;
		public override bool IsTrue(GeoscapeEventContext context)
		{
			return IsTrueForSite(context.Site, context.TriggeringFaction);
		}
		public override bool IsTrueForSite(GeoSite site, GeoFaction visitingFaction)
		{
			// With no SiteTag, only untagged sites pass; otherwise the site must carry that tag,
			// possibly among others.
			if (Base.Global.IsNullOrEmpty(SiteTag))
			{
				if (site.SiteTags.Count > 0)
				{
					return false;
				}
			}
			else if (!site.SiteTags.Contains(SiteTag))
			{
				return false;
			}
			// None skips the mist check; True or False must match the site's mist flag.
			if (IsInMist != 0 && site.IsInMist != ConditionToBoolean(IsInMist))
			{
				return false;
			}
			return true;
		}
	}
}
