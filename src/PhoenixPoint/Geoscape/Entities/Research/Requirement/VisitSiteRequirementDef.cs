/*
 * Filters for counting visited sites; a null FactionDef, GeoSiteType.None or a null AlienBaseDef
 * turns that filter off, and Instantiate builds a VisitSiteRequirement.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using System;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class VisitSiteRequirementDef : ResearchRequirementDef
	{
		public GeoFactionDef FactionDef;
		public GeoSiteType Type;
		public GeoAlienBaseTypeDef AlienBaseDef;
		public override ResearchRequirement Instantiate()
		{
			return new VisitSiteRequirement(this);
		}
	}
}
