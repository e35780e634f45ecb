/*
 * Helpers for inventory slot views. AllSlots lazily flattens several slot lists into one sequence
 * and skips null lists. CanSwap checks whether two slots can trade their items.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.Entities;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	public static class UIInventoryUtils
	{
		public static IEnumerable<UIInventorySlot> AllSlots(params UIInventoryList[] slotLists)
		{
			foreach (UIInventoryList lst in slotLists)
			{
				if (!(lst == null))
				{
					foreach (UIInventorySlot slot in lst.Slots)
					{
						yield return slot;
					}
				}
			}
		}

		public static bool CanSwap(UIInventorySlot slotA, UIInventorySlot slotB)
		{
			// A slot swapped with itself always succeeds. Otherwise an empty slot imposes no
			// requirement: if only slotA holds an item, slotB alone must accept it.
			if (slotB == slotA)
			{
				return true;
			}
			bool canAcceptA = slotA.Item == null || slotB.CanAcceptItem(slotA.Item.ItemDef);
			bool canAcceptB = slotB.Item == null || slotA.CanAcceptItem(slotB.Item.ItemDef);
			return canAcceptA && canAcceptB;
		}
	}
}
