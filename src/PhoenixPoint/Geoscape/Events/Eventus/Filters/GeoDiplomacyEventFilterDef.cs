/*
 * Filter that lets a diplomacy event play only when the secondary faction's def equals FromFaction
 * and the triggering faction's def equals ToFaction. A context that is missing either faction is
 * rejected.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Eventus.Filters
{
	[DontCreateDefaultDefInstance]
	public class GeoDiplomacyEventFilterDef : BaseEventFilterDef
	{
		public GeoFactionDef FromFaction;
		public GeoFactionDef ToFaction;
		public override bool ShouldPlayEvent(BaseEventContext context)
		{
			if (!(context is GeoscapeEventContext geoscapeEventContext) || geoscapeEventContext.TriggeringFaction == null || geoscapeEventContext.SecondaryFaction == null)
			{
				return false;
			}
			if (FromFaction != geoscapeEventContext.SecondaryFaction.Def)
			{
				return false;
			}
			if (ToFaction != geoscapeEventContext.TriggeringFaction.Def)
			{
				return false;
			}
			return true;
		}
	}
}
