/*
 * Def for paying research with items; Instantiate builds the runtime ItemResearchCost and the flag
 * decides whether items are removed.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;

namespace PhoenixPoint.Geoscape.Entities.Research.Cost
{
	public class ItemResearchCostDef : ResearchCostDef
	{
		public ItemDef ItemDef;

		public override ResearchCost Instantiate()
		{
			return new ItemResearchCost(this);
		}

		public bool ConsumeItemsOnCompletion = true;
	}
}
