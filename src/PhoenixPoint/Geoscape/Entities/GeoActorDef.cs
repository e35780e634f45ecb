/*
 * Def type for geoscape actors; it adds no fields to ActorComponentDef.
 */
using Base.Entities;
namespace PhoenixPoint.Geoscape.Entities
{
	public class GeoActorDef : ActorComponentDef
	{
	}
}
