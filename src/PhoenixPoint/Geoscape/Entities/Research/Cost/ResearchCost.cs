/*
 * Base runtime research cost bound to its def: subclasses say whether a faction can afford it and
 * how much it holds, and may take payment when research starts.
 */
using I2.Loc;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Cost
{
	public abstract class ResearchCost
	{
		public readonly ResearchCostDef ResearchCostDef;

		public ResearchCost(ResearchCostDef def)
		{
			ResearchCostDef = def;
		}

		/// <summary>
		/// Takes nothing by default, so a cost only consumes something if a subclass overrides
		/// this.
		/// </summary>
		public virtual void OnResearchStarted(ResearchElement research)
		{
		}

		public abstract bool CanAfford(GeoFaction faction);

		public virtual string GetText(GeoFaction owner)
		{
			if (ResearchCostDef.LocalizationText == null || string.IsNullOrEmpty(ResearchCostDef.LocalizationText.LocalizationKey))
			{
				return string.Empty;
			}
			// Placeholder {0} gets the faction's current value and {1} the def's Amount.
			return string.Format(LocalizationManager.GetTranslation(ResearchCostDef.LocalizationText.LocalizationKey, true, 0, true, false, null, null), CurrentValue(owner), ResearchCostDef.Amount);
		}

		public virtual string GetConfirmation()
		{
			if (ResearchCostDef.ConfirmationText == null || string.IsNullOrEmpty(ResearchCostDef.ConfirmationText.LocalizationKey))
			{
				return string.Empty;
			}
			return string.Format(LocalizationManager.GetTranslation(ResearchCostDef.ConfirmationText.LocalizationKey, true, 0, true, false, null, null), ResearchCostDef.Amount.ToString());
		}
		public abstract int CurrentValue(GeoFaction faction);
	}
}
