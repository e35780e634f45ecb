/*
 * Def for a captured-alien research cost; ClassDef picks which captives count and Instantiate
 * builds the runtime LiveAlienResearchCost.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;

namespace PhoenixPoint.Geoscape.Entities.Research.Cost
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchCostDef))]
	public class LiveAlienResearchCostDef : ResearchCostDef
	{
		public TacUnitClassDef ClassDef;
		public GameTagDef Tag;
		public override ResearchCost Instantiate()
		{
			return new LiveAlienResearchCost(this);
		}
	}
}
