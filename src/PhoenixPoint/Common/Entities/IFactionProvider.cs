/*
 * Returns a GeoFaction for the implementing object through one method.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Common.Entities
{
	public interface IFactionProvider
	{
		GeoFaction GetFaction();
	}
}
