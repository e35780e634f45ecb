/*
 * Keeps a Unity panel of inventory slots in step with a list of items. Init or SetItems stores the
 * items in UnfilteredItems. ApplyFilter then merges stacks, builds FilteredItems from the
 * predicate, clears the slots and lets UpdateList place each filtered item in a slot sized by
 * EnsureSize. After that, handlers attached to each slot through OnSlotCountChanged keep both item
 * lists in step as slot contents change, and _isFiltering mutes that bookkeeping during rebuilds.
 * AddItem and RemoveItem either merge stacks and strip ammo, or load ammo from a source list,
 * depending on AllowStacking, and every acceptance check goes through InventoryListFilter with a
 * FilterData snapshot.
 */
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Equipments;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	/// <summary>
	/// Pointer enter and exit set a focus bool on the Animator passed to Init; without one they do
	/// nothing.
	/// </summary>
	public class UIInventoryList : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		public UIInventorySlot ItemSlotPrefab;

		public UIInventoryList.GeoListType ListType;

		public InventoryListFilterDef InventoryListFilter;

		public bool ActorHasLostHand;

		public VerticalScrollRectScroller ScrollController;

		/// <summary>
		/// Slot count that EnsureSize uses when ListType is Fixed, whatever the item count.
		/// </summary>
		[ConditionalHideInInspector("ListType", UIInventoryList.GeoListType.Fixed, Inverse = true)]
		public int FixedCount;

		/// <summary>
		/// Slots per row in the Modulo layout; EnsureSize divides by it and takes a remainder, so
		/// it must be positive for that layout.
		/// </summary>
		[ConditionalHideInInspector("ListType", UIInventoryList.GeoListType.Modulo, Inverse = true)]
		public int LineCount;

		/// <summary>
		/// Lower bound on the slot count for the Automatic and Modulo layouts.
		/// </summary>
		[ConditionalHideInInspector("ListType", UIInventoryList.GeoListType.Fixed)]
		public int MinCount;

		[Tooltip("if we reorder the items every time a new item is added/moved")]
		public bool OrganizeList = true;

		[Tooltip("if we order the items based on their ViewDef DisplayPriority when Init is called")]
		public bool OrderList;

		[Tooltip("if true will combine items and also stip ammo from items that carry - otherwise the list will try to find ammo and load the items")]
		public bool AllowStacking;

		[Tooltip("Filled slots will be considered available and swaps will be possible by doubleclick")]
		public bool ReplaceByDefault;

		public bool IsStorage;

		public UINavigationalElementsHolder NavigationElementsHolder;

		public Action OnItemLoaded;

		public Action OnItemUnloaded;

		/// <summary>
		/// Snapshot taken by Init; GetAddedItems and GetRemovedItems compare the current items
		/// against it.
		/// </summary>
		private List<ICommonItem> _initialItems;

		private GameTagDef _mutationTag;

		/// <summary>
		/// Predicate on the item's def cast to TacticalItemDef; null lets every item through.
		/// </summary>
		private Predicate<TacticalItemDef> _filter;

		/// <summary>
		/// True while slots are cleared and refilled; the slot handlers then skip list updates and
		/// CanAcceptItem returns true.
		/// </summary>
		private bool _isFiltering;

		private string _animatorFocusParam = "";

		public event UIInventoryList.SlotCountChangedHandler OnSlotCountChanged;

		public event UIInventoryList.SlotItemChangedHandler OnSlotItemChanged;

		public List<UIInventorySlot> Slots { get; private set; } = new List<UIInventorySlot>();

		public List<ICommonItem> UnfilteredItems { get; private set; }

		public List<ICommonItem> FilteredItems { get; private set; }

		/// <summary>
		/// Fetched from SharedData on first use and cached after that.
		/// </summary>
		private GameTagDef MutationTag
		{
			get
			{
				if (this._mutationTag != null)
				{
					return this._mutationTag;
				}
				return this._mutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
			}
		}

		public Animator Animator { get; private set; }

		/// <summary>
		/// Subscribes the list's own slot-count handler, then calls it directly so that any slots
		/// already in Slots also get their item handlers.
		/// </summary>
		public void Awake()
		{
			this.OnSlotCountChanged += new UIInventoryList.SlotCountChangedHandler(this.SlotCountChanged);
			this.SlotCountChanged(this.Slots, true);
		}

		/// <summary>
		/// The list is stored as given, and the slot handlers later edit it in place.
		/// </summary>
		public void SetItems(List<ICommonItem> items)
		{
			this.UnfilteredItems = items;
			this.ApplyFilter();
		}

		/// <summary>
		/// For a dragged slot, marks each slot that has handlers enabled as incompatible in one of
		/// three cases: both slots hold items and UIInventoryUtils.CanSwap refuses, both hold items
		/// and this list's swap rules refuse, or the dragged item would go into an empty slot the
		/// list cannot fill. A null slot clears every flag.
		/// </summary>
		public void UpdateCompatibility(UIInventorySlot slot, bool showAllSlots)
		{
			foreach (UIInventorySlot listSlot in this.Slots)
			{
				if (!(slot == null))
				{
					if (listSlot.EventHandlersEnabled)
					{
						bool incompatible;
						if (!slot.Empty && !listSlot.Empty && !UIInventoryUtils.CanSwap(listSlot, slot))
						{
							incompatible = true;
						}
						else if (!slot.Empty && !listSlot.Empty && !this.CanSwapItems(slot.Item, listSlot.Item))
						{
							incompatible = true;
						}
						else
						{
							incompatible = (!slot.Empty && listSlot.Empty && !this.CanAddItem(slot.Item, null));
						}
						listSlot.Incompatible = incompatible;
					}
				}
				else if (listSlot.EventHandlersEnabled)
				{
					listSlot.Incompatible = false;
				}
			}
			// The indicators read the Incompatible flags set above, so this must run after the
			// loop.
			this.ShowCompatibilityIndicator(slot, showAllSlots);
		}

		public void DisableCompatibilityIndicators()
		{
			foreach (UIInventorySlot slot in this.Slots)
			{
				slot.ShowCompatibilityIndicator(false);
			}
		}

		/// <summary>
		/// Stacking lists first strip a weapon's magazines into separate stacks. Other lists try to
		/// refill the weapon from a stacking source list. The item is then placed, and EnsureSize
		/// runs afterwards because placing it can change the item count.
		/// </summary>
		public void AddItem(ICommonItem item, UIInventorySlot slot = null, UIInventoryList sourceList = null)
		{
			if (this.AllowStacking)
			{
				this.TryStripAmmo(item, slot);
			}
			else
			{
				this.TryLoadAmmo(item, slot, sourceList);
			}
			if (this.AllowStacking)
			{
				slot = this.HandleAddingToSlotStacking(item, slot);
			}
			else
			{
				if (slot == null)
				{
					slot = this.GetFirstAvailableSlot(item.ItemDef, true);
				}
				// The slot handlers attached in SlotCountChanged keep UnfilteredItems and
				// FilteredItems in step with this assignment.
				slot.Item = item;
			}
			this.EnsureSize();
			UIInventoryList.SlotItemChangedHandler onSlotItemChanged = this.OnSlotItemChanged;
			if (onSlotItemChanged == null)
			{
				return;
			}
			onSlotItemChanged(slot);
		}

		/// <summary>
		/// An empty or null source hides every indicator, and a source from this same list changes
		/// nothing. With showAllSlots, every compatible slot lights up; otherwise only the one slot
		/// the item would go to.
		/// </summary>
		private void ShowCompatibilityIndicator(UIInventorySlot slot, bool showAllSlots)
		{
			if (slot == null || slot.Empty)
			{
				using (IEnumerator<UIInventorySlot> enumerator = this.Slots.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.ShowCompatibilityIndicator(false);
					}
					return;
				}
			}
			if (slot.ParentList == this)
			{
				return;
			}
			if (showAllSlots)
			{
				using (IEnumerator<UIInventorySlot> enumerator = this.Slots.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						UIInventorySlot listSlot = enumerator.Current;
						if (!listSlot.Incompatible)
						{
							listSlot.ShowCompatibilityIndicator(true);
						}
					}
					return;
				}
			}
			UIInventorySlot firstAvailableSlot = this.GetFirstAvailableSlot(slot.Item.ItemDef, false);
			if (firstAvailableSlot == null && !this.ReplaceByDefault)
			{
				// Turning ReplaceByDefault on for a moment lets the search return a filled slot,
				// which shows where a swap would happen; the old value is restored at once.
				this.ReplaceByDefault = true;
				firstAvailableSlot = this.GetFirstAvailableSlot(slot.Item.ItemDef, false);
				this.ReplaceByDefault = false;
			}
			if (firstAvailableSlot != null)
			{
				firstAvailableSlot.ShowCompatibilityIndicator(true);
			}
		}

		/// <summary>
		/// Every loaded magazine is unloaded and re-added through AddItem. The recursion stops at
		/// magazines, which carry no Ammo data. OnItemUnloaded fires once when at least one
		/// magazine came out.
		/// </summary>
		private void TryStripAmmo(ICommonItem item, UIInventorySlot itemSlot)
		{
			if (item.CommonItemData.Ammo == null)
			{
				return;
			}
			List<ICommonItem> magazines = item.CommonItemData.Ammo.UnloadMagazines();
			foreach (ICommonItem magazine in magazines)
			{
				this.AddItem(magazine, null, null);
			}
			if (magazines.Any<ICommonItem>())
			{
				Action onItemUnloaded = this.OnItemUnloaded;
				if (onItemUnloaded != null)
				{
					onItemUnloaded();
				}
			}
			if (itemSlot != null)
			{
				itemSlot.UpdateItem();
			}
		}

		/// <summary>
		/// Runs only for an item whose charges are below ChargesMax and only when the source list
		/// allows stacking. For each compatible ammo def in order, it checks the source's slots and
		/// then its UnfilteredItems. TryLoadItemWithItem always returns true, so the first entry
		/// with a matching def ends the search.
		/// </summary>
		public void TryLoadAmmo(ICommonItem item, UIInventorySlot itemSlot, UIInventoryList sourceList)
		{
			if (item.CommonItemData.Ammo == null || item.CommonItemData.Ammo.CurrentCharges >= item.ItemDef.ChargesMax)
			{
				return;
			}
			if (sourceList == null)
			{
				return;
			}
			if (!sourceList.AllowStacking)
			{
				return;
			}
			using (IEnumerator<TacticalItemDef> ammoTypeEnumerator = (item.ItemDef as EquipmentDef).CompatibleAmmunition.AsEnumerable().GetEnumerator())
			{
				while (ammoTypeEnumerator.MoveNext())
				{
					TacticalItemDef ammoType = ammoTypeEnumerator.Current;
					using (IEnumerator<UIInventorySlot> slotEnumerator = sourceList.Slots.GetEnumerator())
					{
						while (slotEnumerator.MoveNext())
						{
							UIInventorySlot ammoSlot = slotEnumerator.Current;
							if (!ammoSlot.Empty && !(ammoSlot.Item.ItemDef != ammoType) && this.TryLoadItemWithItem(item, ammoSlot.Item, ammoSlot))
							{
								if (itemSlot == null)
								{
									return;
								}
								itemSlot.UpdateItem();
								return;
							}
						}
					}
					// This second pass reaches items that are in the source list but not shown in
					// any slot. It passes no slot, so an emptied entry is not removed here.
					using (IEnumerator<ICommonItem> itemEnumerator = sourceList.UnfilteredItems.GetEnumerator())
					{
						while (itemEnumerator.MoveNext())
						{
							ICommonItem ammoItem = itemEnumerator.Current;
							if (!(ammoItem.ItemDef != ammoType) && this.TryLoadItemWithItem(item, ammoItem, null))
							{
								if (itemSlot == null)
								{
									return;
								}
								itemSlot.UpdateItem();
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Puts back into the ammo stack any magazines the item already holds. It then moves single
		/// clones into the item one at a time while the stack is not empty and charges stay below
		/// ChargesMax, firing OnItemLoaded for each one.
		/// </summary>
		private bool TryLoadItemWithItem(ICommonItem item, ICommonItem ammoItem, UIInventorySlot ammoSlot)
		{
			foreach (ICommonItem magazine in item.CommonItemData.Ammo.UnloadMagazines())
			{
				ammoItem.CommonItemData.AddItem(magazine);
			}
			while (!ammoItem.CommonItemData.IsEmpty() && item.CommonItemData.Ammo.CurrentCharges < item.ItemDef.ChargesMax)
			{
				ICommonItem singleItem = ammoItem.GetSingleItem().Clone();
				item.CommonItemData.Ammo.LoadMagazine(singleItem);
				ammoItem.CommonItemData.Subtract(singleItem);
				Action onItemLoaded = this.OnItemLoaded;
				if (onItemLoaded != null)
				{
					onItemLoaded();
				}
			}
			// An ammo stack that has been used up is removed through the list that owns its slot.
			if (ammoItem.CommonItemData.IsEmpty() && ammoSlot != null)
			{
				ammoSlot.ParentList.RemoveItem(ammoItem, ammoSlot);
			}
			return true;
		}

		/// <summary>
		/// In a stacking list, the slot is cleared when it holds this very item or an equal one;
		/// otherwise only the item's amount is subtracted from the stack in the slot. Other lists
		/// always clear the slot.
		/// </summary>
		public void RemoveItem(ICommonItem item, UIInventorySlot slot)
		{
			if (this.AllowStacking)
			{
				if (slot.Item == item || slot.Item.Equals(item))
				{
					slot.Item = null;
				}
				else
				{
					slot.Item.CommonItemData.Subtract(item);
				}
			}
			else
			{
				slot.Item = null;
			}
			this.EnsureSize();
			UIInventoryList.SlotItemChangedHandler onSlotItemChanged = this.OnSlotItemChanged;
			if (onSlotItemChanged == null)
			{
				return;
			}
			onSlotItemChanged(slot);
		}

		/// <summary>
		/// Sums over UnfilteredItems, so items hidden by the filter still count.
		/// </summary>
		public int GetTotalItemWeight()
		{
			int totalWeight = 0;
			using (List<ICommonItem>.Enumerator enumerator = this.UnfilteredItems.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ICommonItem commonItem = enumerator.Current;
					totalWeight += commonItem.CommonItemData.Weight;
				}
				return totalWeight;
			}
		}

		/// <summary>
		/// Also feeds CurrentStorageUsed in CreateFilterData.
		/// </summary>
		public int GetTotalItemStorage()
		{
			int totalStorage = 0;
			using (List<ICommonItem>.Enumerator enumerator = this.UnfilteredItems.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ICommonItem commonItem = enumerator.Current;
					totalStorage += commonItem.CommonItemData.StorageUsed;
				}
				return totalStorage;
			}
		}

		public void OnDisable()
		{
			this.Deinit();
		}

		/// <summary>
		/// Announces the removal of every slot first, so the item handlers are detached before the
		/// slots are emptied and UnfilteredItems is left unchanged. The child slot objects stay
		/// under the transform, and UpdateSlotCount reuses them later.
		/// </summary>
		public void Deinit()
		{
			UIInventoryList.SlotCountChangedHandler onSlotCountChanged = this.OnSlotCountChanged;
			if (onSlotCountChanged != null)
			{
				onSlotCountChanged(this.Slots, false);
			}
			for (int i = this.Slots.Count - 1; i >= 0; i--)
			{
				this.Slots[i].Item = null;
			}
			this.Slots.Clear();
		}

		public void Init(IEnumerable<ICommonItem> items, Animator animator)
		{
			// items is enumerated twice, into two separate lists: the fixed snapshot and the
			// working list that slot changes edit.
			this._initialItems = new List<ICommonItem>(items);
			this.SetItems(new List<ICommonItem>(items));
			this.Animator = animator;
			// For example, a GameObject named Backpack drives the Animator bool BackpackFocus.
			this._animatorFocusParam = base.gameObject.name + "Focus";
		}

		public IEnumerable<ICommonItem> GetAddedItems()
		{
			// Except works like a set: it uses the items' equality and counts duplicates once.
			return this.UnfilteredItems.Except(this._initialItems);
		}

		public IEnumerable<ICommonItem> GetRemovedItems()
		{
			return this._initialItems.Except(this.UnfilteredItems);
		}

		/// <summary>
		/// Rebuilds the slot count for the layout. Fixed always uses FixedCount and only logs when
		/// there are too many items. Automatic uses the larger of the filtered count and MinCount.
		/// Modulo adds whole rows.
		/// </summary>
		public void EnsureSize()
		{
			int count = this.Slots.Count;
			switch (this.ListType)
			{
			case UIInventoryList.GeoListType.Fixed:
			{
				if (this.UnfilteredItems.Count > this.FixedCount)
				{
					Debug.LogError(string.Format("There are {0} items to display in a list with a fixed size of {1}!", this.UnfilteredItems.Count, this.FixedCount));
				}
				if (this.UnfilteredItems.Count < this.FilteredItems.Count)
				{
					Debug.LogError(string.Format("There are only {0} unfiltered items and  {1} filtered!", this.UnfilteredItems.Count, this.FilteredItems.Count));
					foreach (ICommonItem strayItem in this.FilteredItems.Except(this.UnfilteredItems).ToList<ICommonItem>())
					{
						Debug.LogError(string.Format("Filtered contains: {0} that is not in unfiltered!", strayItem));
					}
				}
				this.UpdateSlotCount(this.FixedCount);
				break;
			}
			case UIInventoryList.GeoListType.Automatic:
				this.UpdateSlotCount(Mathf.Max(this.FilteredItems.Count, this.MinCount));
				break;
			case UIInventoryList.GeoListType.Modulo:
			{
				// A full last row gets one extra row, so there is always an empty slot. With
				// LineCount 4: 8 items give 2 + 1 = 3 rows (12 slots), 9 items give 3 rows, and 0
				// items give 1 row.
				int rowCount = Mathf.CeilToInt((float)this.FilteredItems.Count / this.LineCount);
				if (this.FilteredItems.Count % this.LineCount == 0)
				{
					rowCount++;
				}
				this.SetupScrollElement(rowCount);
				this.UpdateSlotCount(Mathf.Max(rowCount * this.LineCount, this.MinCount));
				break;
			}
			}
			if (count != this.Slots.Count)
			{
				// The changed slots are taken from the child slots in hierarchy order, the same
				// order UpdateSlotCount uses. Going from 4 to 12 slots reports indices 4 to 11 as
				// added.
				int firstChangedIndex = Mathf.Min(count, this.Slots.Count);
				int changedCount = Mathf.Abs(this.Slots.Count - count);
				List<UIInventorySlot> allSlots = base.GetComponentsInChildren<UIInventorySlot>(true).ToList<UIInventorySlot>();
				UIInventoryList.SlotCountChangedHandler onSlotCountChanged = this.OnSlotCountChanged;
				if (onSlotCountChanged == null)
				{
					return;
				}
				onSlotCountChanged(allSlots.GetRange(firstChangedIndex, changedCount), this.Slots.Count > count);
			}
		}

		/// <summary>
		/// The visible row count is the viewport height over the prefab slot height, rounded; for
		/// example 300 / 64 = 4.69 gives 5.
		/// </summary>
		private void SetupScrollElement(int rows)
		{
			if (this.ScrollController == null)
			{
				return;
			}
			this.ScrollController.VerticalElements = rows;
			float viewportHeight = (this.ScrollController.transform as RectTransform).rect.height;
			float slotHeight = (this.ItemSlotPrefab.transform as RectTransform).rect.height;
			this.ScrollController.VisibleElements = Mathf.RoundToInt(viewportHeight / slotHeight);
		}

		/// <summary>
		/// Merges each later item into the first item with the same ItemDef and builds a new
		/// UnfilteredItems without the merged ones. The first item of each def keeps its place in
		/// the order.
		/// </summary>
		private void StackItems()
		{
			if (!this.AllowStacking)
			{
				return;
			}
			List<ICommonItem> mergedItems = new List<ICommonItem>();
			Dictionary<ItemDef, ICommonItem> firstOfDef = new Dictionary<ItemDef, ICommonItem>();
			foreach (ICommonItem commonItem in this.UnfilteredItems)
			{
				if (!firstOfDef.ContainsKey(commonItem.ItemDef))
				{
					firstOfDef[commonItem.ItemDef] = commonItem;
				}
				else
				{
					firstOfDef[commonItem.ItemDef].CommonItemData.AddItem(commonItem);
					mergedItems.Add(commonItem);
				}
			}
			this.UnfilteredItems = this.UnfilteredItems.Except(mergedItems).ToList<ICommonItem>();
		}

		/// <summary>
		/// Items that find no slot are skipped but stay in both lists. Finding a filled slot means
		/// merging into it, so the merged item is dropped from FilteredItems.
		/// </summary>
		private void UpdateList()
		{
			this.EnsureSize();
			List<ICommonItem> filteredItems = this.FilteredItems;
			List<ICommonItem> mergedItems = new List<ICommonItem>();
			foreach (ICommonItem commonItem in filteredItems)
			{
				UIInventorySlot firstAvailableSlot = this.GetFirstAvailableSlot(commonItem, true);
				if (!(firstAvailableSlot == null))
				{
					if (firstAvailableSlot.Item != null)
					{
						Debug.LogError("Inventory list trying to stack filtered items, call StackItems instead!");
						firstAvailableSlot.Item.CommonItemData.AddItem(commonItem);
						mergedItems.Add(commonItem);
					}
					else
					{
						firstAvailableSlot.Item = commonItem;
					}
				}
			}
			this.FilteredItems = this.FilteredItems.Except(mergedItems).ToList<ICommonItem>();
			this.NavigationElementsHolder.RefreshInteractableList();
		}

		/// <summary>
		/// Without items the filter is only stored, and the next SetItems applies it.
		/// </summary>
		public void SetFilter(Predicate<TacticalItemDef> filter)
		{
			this._filter = filter;
			if (this.UnfilteredItems != null)
			{
				this.ApplyFilter();
			}
		}

		private void ApplyFilter()
		{
			this._isFiltering = true;
			this.StackItems();
			// With no filter, FilteredItems is the same list object as UnfilteredItems, so an edit
			// to one shows in the other, and so does the sort below.
			this.FilteredItems = ((this._filter == null) ? this.UnfilteredItems : (from item in this.UnfilteredItems
			where this._filter(item.ItemDef as TacticalItemDef)
			select item).ToList<ICommonItem>());
			if (this.OrderList && this.FilteredItems.Any<ICommonItem>())
			{
				// Sorts by ascending DisplayPriority, so a priority of 1 comes before a priority
				// of 3.
				this.FilteredItems.Sort((ICommonItem x, ICommonItem y) => x.ItemDef.ViewElementDef.DisplayPriority - y.ItemDef.ViewElementDef.DisplayPriority);
			}
			// Clearing from the last slot runs while _isFiltering is set, so the item lists stay
			// unchanged.
			for (int i = this.Slots.Count - 1; i >= 0; i--)
			{
				this.Slots[i].Item = null;
			}
			this.UpdateList();
			this._isFiltering = false;
		}

		/// <summary>
		/// A target slot holding the same def takes the item into its stack. A slot holding a
		/// different def is ignored, and the search moves on to any stack of that def and then to
		/// the first free slot.
		/// </summary>
		private UIInventorySlot HandleAddingToSlotStacking(ICommonItem item, UIInventorySlot slot = null)
		{
			if (slot != null && slot.Item != null)
			{
				if (slot.Item.ItemDef == item.ItemDef)
				{
					slot.Item.CommonItemData.AddItem(item);
					return slot;
				}
				slot = null;
			}
			if (slot == null)
			{
				slot = this.GetSlotWithStackOfItems(item.ItemDef, true);
				if (slot != null)
				{
					slot.Item.CommonItemData.AddItem(item);
					return slot;
				}
				slot = this.GetFirstAvailableSlot(item, true);
			}
			// The slot gets a clone, not the item object that was passed in.
			slot.Item = item.Clone();
			return slot;
		}

		/// <summary>
		/// Reuses every child slot, inactive ones too, and creates prefab copies only for the
		/// shortfall. The first count children are switched on and listed in Slots; the rest are
		/// switched off and emptied.
		/// </summary>
		private void UpdateSlotCount(int count)
		{
			List<UIInventorySlot> allSlots = base.GetComponentsInChildren<UIInventorySlot>(true).ToList<UIInventorySlot>();
			int missingCount = count - allSlots.Count;
			for (int i = 0; i < missingCount; i++)
			{
				UIInventorySlot newSlot = UnityEngine.Object.Instantiate<UIInventorySlot>(this.ItemSlotPrefab);
				newSlot.name = this.ItemSlotPrefab.name + " " + base.transform.childCount;
				newSlot.transform.SetParent(base.transform, false);
				allSlots.Add(newSlot);
			}
			this.Slots.Clear();
			for (int j = 0; j < allSlots.Count; j++)
			{
				UIInventorySlot childSlot = allSlots[j];
				childSlot.gameObject.SetActive(j < count);
				if (j < count)
				{
					this.Slots.Add(childSlot);
				}
				else
				{
					childSlot.Item = null;
				}
			}
		}

		public UIInventorySlot GetFirstAvailableSlot(ICommonItem item, bool logErrorOnIncompatible = true)
		{
			return this.GetFirstAvailableSlot(item.ItemDef, logErrorOnIncompatible);
		}

		/// <summary>
		/// Checks the list-level filter, then an existing stack of the same def when stacking is
		/// allowed, then the first slot that is empty (or any slot when ReplaceByDefault is set)
		/// and accepts the def.
		/// </summary>
		public UIInventorySlot GetFirstAvailableSlot(ItemDef item, bool logErrorOnIncompatible = true)
		{
			if (!this.CanAcceptItem(item))
			{
				if (logErrorOnIncompatible)
				{
					Debug.LogError(string.Format("GetFirstAvailableSlot: List {0} can't accept item item {1}!", this, item));
				}
				return null;
			}
			UIInventorySlot availableSlot = null;
			if (this.AllowStacking)
			{
				availableSlot = this.GetSlotWithStackOfItems(item, logErrorOnIncompatible);
			}
			if (availableSlot == null)
			{
				availableSlot = this.Slots.FirstOrDefault((UIInventorySlot s) => (this.ReplaceByDefault || s.Empty) && s.CanAcceptItem(item));
			}
			if (availableSlot == null && logErrorOnIncompatible)
			{
				Debug.LogError(string.Format("GetFirstAvailableSlot:There is no compatible slot for item {0} in list {1}!", item, this));
			}
			return availableSlot;
		}

		/// <summary>
		/// With a slot, the slot must accept the def, and it must either be empty and accepted by
		/// the list or be filled and allow the swap. Without a slot, the check is whether any
		/// available slot exists.
		/// </summary>
		public bool CanAddItem(ICommonItem item, UIInventorySlot slot = null)
		{
			if (slot != null)
			{
				return slot.CanAcceptItem(item.ItemDef) && ((slot.Empty && this.CanAcceptItem(item)) || (!slot.Empty && this.CanSwapItems(item, slot.Item)));
			}
			slot = this.GetFirstAvailableSlot(item, false);
			return slot != null;
		}

		/// <summary>
		/// Describes the list's current contents for InventoryListFilter: the defs of all
		/// unfiltered items, storage used, and LostHands as 1 or 0.
		/// </summary>
		private FilterData CreateFilterData(ItemDef addedItem, ICommonItem removedItem = null)
		{
			int lostHands = 0;
			if (this.ActorHasLostHand)
			{
				lostHands = 1;
			}
			int totalItemStorage = this.GetTotalItemStorage();
			FilterData filterData = new FilterData
			{
				AddedItem = addedItem,
				CurrentItems = (from s in this.UnfilteredItems
				select s.ItemDef).ToList<ItemDef>(),
				LostHands = lostHands,
				CurrentStorageUsed = totalItemStorage
			};
			if (removedItem != null)
			{
				filterData.RemovedItem = removedItem.ItemDef;
			}
			return filterData;
		}

		private bool CanAcceptItem(ICommonItem item)
		{
			return this.CanAcceptItem(item.ItemDef);
		}

		/// <summary>
		/// Passes when no filter is set or when the filter allows either adding the item or
		/// swapping it in.
		/// </summary>
		private bool CanAcceptItem(ItemDef item)
		{
			if (this._isFiltering)
			{
				return true;
			}
			FilterData filterData = this.CreateFilterData(item, null);
			return this.InventoryListFilter == null || this.InventoryListFilter.CanAddItem(filterData) || this.InventoryListFilter.CanSwapItems(filterData);
		}

		/// <summary>
		/// A removed item with the mutation tag can only leave a list marked IsStorage.
		/// </summary>
		private bool CanSwapItems(ICommonItem addedItem, ICommonItem removedItem)
		{
			if (removedItem != null && removedItem.ItemDef.Tags.Contains(this.MutationTag) && !this.IsStorage)
			{
				return false;
			}
			FilterData filterData = this.CreateFilterData(addedItem.ItemDef, removedItem);
			return !(this.InventoryListFilter != null) || this.InventoryListFilter.CanSwapItems(filterData);
		}

		/// <summary>
		/// Returns the first filled slot that holds this exact def, after the list-level acceptance
		/// check.
		/// </summary>
		public UIInventorySlot GetSlotWithStackOfItems(ItemDef itemDef, bool logErrorOnIncompatible = true)
		{
			if (!this.CanAcceptItem(itemDef))
			{
				if (logErrorOnIncompatible)
				{
					Debug.LogError(string.Format("GetSlotWithStackOfItems: There is no compatible slot for item {0} in list {1}!", itemDef, this));
				}
				return null;
			}
			return this.Slots.FirstOrDefault((UIInventorySlot s) => !s.Empty && s.Item.ItemDef == itemDef);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			Animator animator = this.Animator;
			if (animator == null)
			{
				return;
			}
			animator.SetBool(this._animatorFocusParam, true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			Animator animator = this.Animator;
			if (animator == null)
			{
				return;
			}
			animator.SetBool(this._animatorFocusParam, false);
		}

		/// <summary>
		/// The old item's entry is removed from UnfilteredItems here, once; ItemChangedHandler
		/// then removes it from FilteredItems and adds the new item.
		/// </summary>
		private void ItemChangingHandler(UIInventorySlot slot, ICommonItem oldItem, ICommonItem newItem)
		{
			if (this._isFiltering)
			{
				return;
			}
			if (oldItem != null)
			{
				this.UnfilteredItems.Remove(oldItem);
			}
		}

		/// <summary>
		/// The new item is inserted at its slot index, capped at the list length, so slot 5 in a
		/// list of 3 items inserts at index 3. A slot that is not in Slots appends instead. An item
		/// the filter rejects stays in UnfilteredItems, but its slot is emptied again while the
		/// handlers are muted.
		/// </summary>
		private void ItemChangedHandler(UIInventorySlot slot, ICommonItem oldItem, ICommonItem newItem)
		{
			if (this._isFiltering)
			{
				return;
			}
			if (oldItem != null)
			{
				if (this.FilteredItems.Contains(oldItem))
				{
					this.FilteredItems.Remove(oldItem);
				}
			}
			if (newItem != null)
			{
				int slotIndex = this.Slots.IndexOf(slot);
				if (slotIndex != -1)
				{
					slotIndex = Math.Min(slotIndex, this.UnfilteredItems.Count);
					this.UnfilteredItems.Insert(slotIndex, newItem);
				}
				else
				{
					this.UnfilteredItems.Add(newItem);
				}
				bool passesFilter = true;
				if (this._filter != null)
				{
					passesFilter = this._filter(newItem.ItemDef as TacticalItemDef);
				}
				if (passesFilter)
				{
					this.FilteredItems.Add(newItem);
					return;
				}
				this._isFiltering = true;
				slot.Item = null;
				slot.UpdateItem();
				this._isFiltering = false;
			}
		}

		/// <summary>
		/// Attaches the list's item handlers to slots that were added and detaches them from slots
		/// that were removed.
		/// </summary>
		private void SlotCountChanged(IEnumerable<UIInventorySlot> delta, bool added)
		{
			foreach (UIInventorySlot slot in delta)
			{
				if (added)
				{
					slot.OnItemChangingHandlers.AddUnique(new UIInventorySlot.ItemChangedHandler(this.ItemChangingHandler), 0);
					slot.OnItemChangedHandlers.AddUnique(new UIInventorySlot.ItemChangedHandler(this.ItemChangedHandler), 0);
				}
				else
				{
					slot.OnItemChangingHandlers.Remove(new UIInventorySlot.ItemChangedHandler(this.ItemChangingHandler));
					slot.OnItemChangedHandlers.Remove(new UIInventorySlot.ItemChangedHandler(this.ItemChangedHandler));
				}
			}
		}

		/// <summary>
		/// Chooses how EnsureSize sizes the slot list.
		/// </summary>
		public enum GeoListType
		{
			Automatic,
			Fixed,
			Modulo
		}

		/// <summary>
		/// Receives the slots that were added or removed and whether they were added.
		/// </summary>
		public delegate void SlotCountChangedHandler(IEnumerable<UIInventorySlot> delta, bool added);

		public delegate void SlotItemChangedHandler(UIInventorySlot slot);
	}
}
