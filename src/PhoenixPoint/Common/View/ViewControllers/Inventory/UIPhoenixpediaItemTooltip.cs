/*
 * Tooltip for encyclopedia items. ShowItem fills the panel header and abilities, then links the
 * panel to the item's stat rows, with no comparison item.
 */
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	public class UIPhoenixpediaItemTooltip : UIItemTooltip
	{
		public void ShowItem(ItemDef hoveredItem)
		{
			this.SetupPanel(hoveredItem, this.InfoPanel, false);
			var data = this.GetItemData(hoveredItem, null);
			this.InfoPanel.LinkToData(data, false);
		}

		[Header("Hierarchy")]
		public UIInventoryTooltipItemPanel InfoPanel;
	}
}
