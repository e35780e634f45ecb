/*
 * Def for one research cost: how much is needed, text for display and confirmation, and a factory
 * for its runtime cost object.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.UI;

namespace PhoenixPoint.Geoscape.Entities.Research.Cost
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public abstract class ResearchCostDef : BaseDef
	{
		public int Amount = 1;
		public LocalizedTextBind LocalizationText;

		public LocalizedTextBind ConfirmationText;

		public abstract ResearchCost Instantiate();
	}
}
