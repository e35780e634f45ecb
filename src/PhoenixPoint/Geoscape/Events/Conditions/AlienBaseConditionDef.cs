/*
 * Event condition that passes when the site's alien base is of the configured type, or for any
 * site when no type is set.
 */
using Base.Defs;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Conditions
{
	[DontCreateDefaultDefInstance]
	public class AlienBaseConditionDef : GeoEventVariationConditionDef
	{
		public GeoAlienBaseTypeDef BaseTypeDef;
		public override bool IsTrue(GeoscapeEventContext context)
		{
			return IsTrueForSite(context.Site, context.TriggeringFaction);
		}
		public override bool IsTrueForSite(Entities.GeoSite site, GeoFaction visitingFaction)
		{
			Entities.GeoAlienBase alienBase = site.GetComponent<Entities.GeoAlienBase>();
			// The base type is compared only when BaseTypeDef is set; a null BaseTypeDef accepts
			// the site.
			if (BaseTypeDef != null)
			{
				if (BaseTypeDef != alienBase.AlienBaseTypeDef)
				{
					return false;
				}
			}
			return true;
		}
	}
}
