/*
 * Filter that accepts any geoscape event context and rejects every other context type.
 */
using Base.Defs;
using Base.Eventus;
namespace PhoenixPoint.Geoscape.Events.Eventus.Filters
{
	[DontCreateDefaultDefInstance]
	public class GeoSDIEventFilterDef : BaseEventFilterDef
	{
		public override bool ShouldPlayEvent(BaseEventContext context)
		{
			if (!(context is GeoscapeEventContext))
			{
				return false;
			}
			return true;
		}
	}
}
