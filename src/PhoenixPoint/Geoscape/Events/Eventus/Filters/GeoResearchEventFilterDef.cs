/*
 * Filter for research events: the completed research's Id must equal ResearchID, and when
 * ResearchedBy is set, the triggering faction's def must equal it.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Eventus.Filters
{
	[DontCreateDefaultDefInstance]
	public class GeoResearchEventFilterDef : BaseEventFilterDef
	{
		public GeoFactionDef ResearchedBy;
		public string ResearchID;
		public override bool ShouldPlayEvent(BaseEventContext context)
		{
			if (!(context is GeoscapeEventContext geoscapeEventContext) || geoscapeEventContext.Research == null)
			{
				return false;
			}
			if (ResearchedBy != null)
			{
				if (geoscapeEventContext.TriggeringFaction.Def != ResearchedBy)
				{
					return false;
				}
			}
			// The Id match is an exact, case-sensitive string comparison.
			if (geoscapeEventContext.Research.ResearchDef.Id != ResearchID)
			{
				return false;
			}
			return true;
		}
	}
}
