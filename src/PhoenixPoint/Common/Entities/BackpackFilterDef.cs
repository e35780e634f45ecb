/*
 * Backpack inventory filter that, after the base checks, rejects items with a body part aspect
 * and, when adding, also rejects items mounted to the body.
 */
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	[CreateAssetMenu(fileName = "BackpackFilterDef", menuName = "Defs/UI/BackpackFilterDef")]
	public class BackpackFilterDef : InventoryListFilterDef
	{
		public override bool CanAddItem(FilterData filterData)
		{
			if (!base.CanAddItem(filterData))
			{
				return false;
			}
			// Items that are not a TacticalItemDef pass these checks.
			TacticalItemDef tacticalItemDef = filterData.AddedItem as TacticalItemDef;
			if (tacticalItemDef != null && (bool)tacticalItemDef.BodyPartAspectDef)
			{
				return false;
			}
			if (tacticalItemDef != null && tacticalItemDef.IsMountedToBody)
			{
				return false;
			}
			return true;
		}

		public override bool CanSwapItems(FilterData filterData)
		{
			if (!base.CanSwapItems(filterData))
			{
				return false;
			}
			// Swapping checks only the body part aspect, not IsMountedToBody.
			TacticalItemDef tacticalItemDef = filterData.AddedItem as TacticalItemDef;
			if (tacticalItemDef != null && (bool)tacticalItemDef.BodyPartAspectDef)
			{
				return false;
			}
			return true;
		}
	}
}
