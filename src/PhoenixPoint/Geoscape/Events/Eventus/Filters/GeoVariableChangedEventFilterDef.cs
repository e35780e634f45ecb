/*
 * Filter that plays an event only when the context reports a change to the variable named
 * VariableName; an unset name rejects every context.
 */
using Base.Defs;
using Base.Eventus;
namespace PhoenixPoint.Geoscape.Events.Eventus.Filters
{
	[DontCreateDefaultDefInstance]
	public class GeoVariableChangedEventFilterDef : BaseEventFilterDef
	{
		public string VariableName;
		public override bool ShouldPlayEvent(BaseEventContext context)
		{
			if (!(context is GeoscapeEventContext geoscapeEventContext))
			{
				return false;
			}
			if (string.IsNullOrEmpty(VariableName))
			{
				return false;
			}
			if (geoscapeEventContext.VariableChanged != VariableName)
			{
				return false;
			}
			return true;
		}
	}
}
