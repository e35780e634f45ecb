/*
 * Two inventory list filters decide whether an item may be added to or swapped into a list. The
 * ready-items filter runs the base check first. It then sorts the current items by hands used:
 * one-handed items past the one-handed cap are counted against the two-handed slots. The added
 * item is tested against both caps and the unit's lost hands, and a swap first takes the removed
 * item out of the counted list. The storage filter instead compares total storage use with a limit
 * set at runtime, where a negative limit means no limit.
 */
using System.Linq;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
    /// <summary>
    /// Logic for filter equipped items list
    /// </summary>
    [CreateAssetMenu(fileName = "ReadyItemsListFilterDef", menuName = "Defs/UI/ReadyItemsListFilterDef")]
    public class ReadyItemsListFilterDef : InventoryListFilterDef
    {
        /// <summary>
        /// Cap on one-handed items; one-handed items past this cap are counted as if they filled a
        /// two-handed slot.
        /// </summary>
        public int MaxOneHandedItems;

        [Tooltip("The two-handed item slot can also work as an additional one-handed slot")]
        public int MaxTwoHandedItems;

        public override bool CanAddItem(FilterData filterData)
        {
            // If the base filter rejects the item, the hand-slot counting is skipped.
            if (!base.CanAddItem(filterData))
                return false;

            return CanAddItemInternal(filterData);
        }

        public override bool CanSwapItems(FilterData filterData)
        {
            if (!base.CanSwapItems(filterData))
                return false;

            // With nothing being removed, a swap is judged exactly like a plain add.
            if (filterData.RemovedItem == null)
                return CanAddItemInternal(filterData);

            // The error is only logged; Remove below then finds nothing, so every current item is
            // still counted.
            if (!filterData.CurrentItems.Contains(filterData.RemovedItem))
                Debug.LogError("Trying to swap with item not in list!");

            // The removed item is dropped from a copy of the list, and that copy replaces
            // CurrentItems so the capacity check counts only the items that stay.
            var remainingItems = filterData.CurrentItems.ToList();
            remainingItems.Remove(filterData.RemovedItem);
            filterData.CurrentItems = remainingItems;

            return CanAddItemInternal(filterData);
        }

        private bool CanAddItemInternal(FilterData filterData)
        {
            // Items with a body part aspect are never accepted into the ready list.
            if (filterData.AddedItem is TacticalItemDef tacticalItemDef && tacticalItemDef.BodyPartAspectDef != null)
                return false;

            int oneHandedItemsCount = 0;
            int moreThanOneHandItemsCount = 0;

            // Example with MaxOneHandedItems 2 and items using 1, 1, 1, 2 hands: the first two
            // one-handed items give oneHanded 2, the third overflows and the two-handed item adds
            // to it, giving moreThanOneHand 2. Items using 0 hands are not counted.
            foreach (var item in filterData.CurrentItems)
            {
                if (item.HandsToUse > 1)
                {
                    moreThanOneHandItemsCount++;
                }
                else if (item.HandsToUse > 0 && oneHandedItemsCount >= this.MaxOneHandedItems)
                    moreThanOneHandItemsCount++;
                else if (item.HandsToUse > 0)
                    oneHandedItemsCount++;
            }

            // A negative LostHands marks the value as unset, and the item is rejected.
            if (filterData.LostHands < 0)
            {
                Debug.LogError($"{nameof(ReadyItemsListFilterDef)} called without LostHands set!", this);
                return false;
            }

            // Check if we are trying to change/swap value, while the overriding will put us in overload
            if (filterData.CurrentItems.Contains(filterData.AddedItem))
            {
                // If we are exactly on the threshold of capacity, setting to the same item should be allowed, because it will load-it-again instead of, load new one and quick-unload old one.
                if (moreThanOneHandItemsCount<=MaxTwoHandedItems &&
                    oneHandedItemsCount <= MaxOneHandedItems)
                    return true;
            }

            // A two-handed item needs a free two-handed slot and no lost hands.
            if (filterData.AddedItem.HandsToUse > 1)
            {
                if (moreThanOneHandItemsCount >= this.MaxTwoHandedItems ||
                    filterData.LostHands > 0)
                    return false;
            }

            // Example with caps 2 and 1: once oneHanded plus moreThanOneHand reaches 3, every slot
            // is taken and a one-handed item is refused.
            if (filterData.AddedItem.HandsToUse < 2)
            {
                if (oneHandedItemsCount + moreThanOneHandItemsCount >=
                    this.MaxOneHandedItems + this.MaxTwoHandedItems)
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Logic for filter storage items list
    /// </summary>
    [CreateAssetMenu(fileName = "StorageListFilterDef", menuName = "Defs/UI/StorageListFilterDef")]
    public class StorageListFilterDef : InventoryListFilterDef
    {
        /// <summary>
        /// Starts at -1, meaning unlimited, until SetStorageLimit is called.
        /// </summary>
        private int _storageLimit = -1;

        public override bool CanAddItem(FilterData filterData)
        {
            return CanPerformMove(filterData);
        }

        public override bool CanSwapItems(FilterData filterData)
        {
            return CanPerformMove(filterData);
        }

        public void SetStorageLimit(int storageLimit)
        {
            _storageLimit = storageLimit;
        }

        private bool CanPerformMove(FilterData filterData)
        {
            if (_storageLimit < 0)
                return true;

            // A negative CurrentStorageUsed means it was never filled in, so the move is refused.
            if (filterData.CurrentStorageUsed < 0)
            {
                Debug.LogError($"CurrentStorageUsed is not innitialized when trying to add item to {nameof(StorageListFilterDef)}!!", this);
                return false;
            }

            var addedItemStorage = filterData.AddedItem.StorageUsed;

            // Example: used 10, added 4 and removed 3 give 11, which passes a limit of 11 because
            // the comparison is inclusive.
            var finalStorageAmount = filterData.CurrentStorageUsed + addedItemStorage;
            if (filterData.RemovedItem != null)
                finalStorageAmount -= filterData.RemovedItem.StorageUsed;

            return finalStorageAmount <= _storageLimit;
        }
    }
}
