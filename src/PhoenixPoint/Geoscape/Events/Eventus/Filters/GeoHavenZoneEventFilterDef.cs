/*
 * Filter for haven zone events: the context's zone def must equal ZoneDef, and when ConstructedBy
 * is set, the triggering faction's def must equal it.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Eventus.Filters
{
	[DontCreateDefaultDefInstance]
	public class GeoHavenZoneEventFilterDef : BaseEventFilterDef
	{
		public GeoFactionDef ConstructedBy;
		public GeoHavenZoneDef ZoneDef;
		public override bool ShouldPlayEvent(BaseEventContext context)
		{
			if (!(context is GeoscapeEventContext geoscapeEventContext) || geoscapeEventContext.HavenZone == null)
			{
				return false;
			}
			if (ConstructedBy != null)
			{
				if (geoscapeEventContext.TriggeringFaction.Def != ConstructedBy)
				{
					return false;
				}
			}
			// ZoneDef is always compared, unlike the optional ConstructedBy.
			if (ZoneDef != geoscapeEventContext.HavenZone.Def)
			{
				return false;
			}
			return true;
		}
	}
}
