/*
 * Research cost paid in stored items of one def. CurrentValue counts matching stock, capped at the
 * def's Amount, CanAfford compares that count with Amount, and OnResearchStarted removes the items
 * from the faction's storage when ConsumeItemsOnCompletion is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Cost
{
	public class ItemResearchCost : ResearchCost
	{
		public ItemResearchCostDef CostDef { get { return (ItemResearchCostDef)ResearchCostDef; } }
		public ItemResearchCost(ResearchCostDef def) : base(def) { }

		public override bool CanAfford(GeoFaction faction)
		{
			return CurrentValue(faction) >= CostDef.Amount;
		}

		public override void OnResearchStarted(ResearchElement research)
		{
			ItemResearchCostDef costDef = CostDef;
			// The flag is read at research start, so with it set the items leave storage when
			// research begins; with it cleared nothing is taken.
			if (!costDef.ConsumeItemsOnCompletion)
			{
				return;
			}
			ItemStorage itemStorage = research.Faction.ItemStorage;
			KeyValuePair<ItemDef, GeoItem> storedEntry = itemStorage.Items.FirstOrDefault((KeyValuePair<ItemDef, GeoItem> t) => t.Key == costDef.ItemDef);
			ItemDef costItemDef = storedEntry.Key;
			// A default pair has a null value, which means the storage holds no entry for the
			// item.
			if (storedEntry.Value == null)
			{
				throw new InvalidOperationException("Item cost " + costDef.ItemDef.name + " for research " + research.ResearchDef.name + " does not exist!");
			}
			itemStorage.RemoveItem(new GeoItem(costItemDef, costDef.Amount, costItemDef.ChargesMax));
		}

		public override int CurrentValue(GeoFaction faction)
		{
			// Example: 5 matching items stored with Amount 3 gives min(5, 3) = 3, so the value
			// never exceeds the cost.
			return Mathf.Min(faction.ItemStorage.Items.Sum((KeyValuePair<ItemDef, GeoItem> item) => (item.Key == CostDef.ItemDef) ? item.Value.CommonItemData.Count : 0), CostDef.Amount);
		}

		public override string GetConfirmation()
		{
			if (ResearchCostDef.ConfirmationText == null || string.IsNullOrEmpty(ResearchCostDef.ConfirmationText.LocalizationKey))
			{
				return string.Empty;
			}
			// Placeholder {0} gets the amount and {1} the item's translated display name.
			return string.Format(LocalizationManager.GetTranslation(ResearchCostDef.ConfirmationText.LocalizationKey, true, 0, true, false, null, null), CostDef.Amount.ToString(), LocalizationManager.GetTranslation(CostDef.ItemDef.GetDisplayName().LocalizationKey, true, 0, true, false, null, null));
		}
	}
}
