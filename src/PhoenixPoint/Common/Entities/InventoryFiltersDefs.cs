/*
 * Carries inventory state to list filters. Their default rule caps the item count at MaxItems, and
 * a negative MaxItems lifts the cap.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using PhoenixPoint.Common.Entities.Items;

namespace PhoenixPoint.Common.Entities;

public class FilterData
{
	public int LostHands = -1;

	public int CurrentStorageUsed = -1;

	public ItemDef AddedItem;

	public ItemDef RemovedItem;

	public IEnumerable<ItemDef> CurrentItems;
}
public abstract class InventoryListFilterDef : BaseDef
{
	public int MaxItems = -1;

	public virtual bool CanAddItem(FilterData filterData)
	{
		if (MaxItems < 0)
		{
			return true;
		}
		return filterData.CurrentItems.Count() < MaxItems;
	}

	public virtual bool CanSwapItems(FilterData filterData)
	{
		if (MaxItems < 0)
		{
			return true;
		}
		// Uses <= because a swap keeps the count the same. With MaxItems 3 and three items, adding
		// fails but swapping passes.
		return filterData.CurrentItems.Count() <= MaxItems;
	}
}
