/*
 * Drives a post-mission screen that lists, per soldier, the items they came back without and lets
 * the player re-manufacture them one at a time or all at once. Init must run first: it stores the
 * faction and the missing-item lists, builds the manufacturing queue view, computes
 * _replenishedState and then builds the item rows. _replenishedState holds one flag per missing
 * item, in the same order in which RefreshItemList creates rows, so Items[i] and
 * _replenishedState[i] describe the same row. Items with zero manufacture-point cost are created
 * at once and put on the soldier. Other items go to the faction queue, and a status-bar message is
 * shown for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.UI;
using Base.Levels;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using UnityEngine;
using UnityEngine.UI;
using static PhoenixPoint.Geoscape.View.ViewModules.UIModuleManufacturing;
using static PhoenixPoint.Geoscape.Entities.PostmissionReplenishManager;
using static PhoenixPoint.Common.Entities.Items.ItemManufacturing;
using Base.Utils;


namespace PhoenixPoint.Geoscape.View.ViewModules
{
    /// <summary>
    /// Screen module that keeps _missingItems, the character item lists and the manufacturing queue
    /// in step, rebuilding its rows after each change.
    /// </summary>
    public class UIModuleReplenish : UIModuleBehavior
	{
        #region Serializable Data

        [Header("Linkable objects")]
		[LinkableUIAsset]
		public GeoManufactureItem ItemListPrefab;
		[LinkableUIAsset]
		public SoldierSlotController SoldierHeaderPrefab;
		[LinkableUIAsset]
		public RectTransform ItemListContainer;
		
		[LinkableUIAsset]
		public Canvas ItemTooltip;
		[LinkableUIAsset]
		public Text NoItemsText;

		[LinkableUIAsset]
		public	RectTransform ItemQueueContainer;
		[LinkableUIAsset]
		public GeoManufactureQueueItem CurrentItem;
		[LinkableUIAsset]
		public GeoManufactureQueueItem ItemQueueElementPrefab;
		[LinkableUIAsset]
		public UIManufacturingTooltip Tooltip;
		[LinkableUIAsset]
		public Canvas ItemRollOver;

		[LinkableUIAsset]
		public UIModuleStatusBarMessages StatusBarMessagesModule;

		[LinkableUIAsset]
		public PhoenixGeneralButton ReplenishAllButton;

		[LinkableUIAsset]
		public ResourceIconContainer MaterialsResources;
		[LinkableUIAsset]
		public ResourceIconContainer TechResources;
		
		/// <summary>
		/// When false, a queued item keeps its row, but its flag in _replenishedState is set, so
		/// the row's add button is disabled and it shows the already-in-queue text.
		/// </summary>
		[UnityEngine.Header("if true will remove items from missing when they are added to the queue")]
		public bool hideMissingWhenAddedToQueue = true;

		[LinkableUIAsset]
		public PhoenixGeneralButton OkButton;
		
		[Header("Optional")]
		public GameObject SoldierFooterPrefab;

		[Header("Localization")]

		public LocalizedTextBind AddedToQueueTranslation;

		public LocalizedTextBind EquippedToSoldierTranslation;

		public LocalizedTextBind AlreadyInQueueTranslation;


		private GeoscapeViewContext _context;
		/// <summary>
		/// Flags are appended soldier by soldier in the order equipment, inventory, armour,
		/// matching the row order of RefreshItemList. A flag is true when a matching def was found
		/// in the manufacturing queue.
		/// </summary>
		List<bool> _replenishedState = new List<bool>();

		#endregion Serializable Data
		/// <summary>
		/// Rows in creation order; an index here is also the index of the row's flag in
		/// _replenishedState.
		/// </summary>
		public List<GeoManufactureItem> Items { get; private set; } = new List<GeoManufactureItem>();

		private IManufacturableUIElement _hoveredItem;

		private GeoPhoenixFaction _faction;

		private List<PostmissionReplenishManager.MissingItems> _missingItems;

		#region Unity Callbacks

		private void Awake()
		{
			// The current production is treated as queue index 0, so cancelling it cancels index 0
			// and rebuilds the queue view.
			CurrentItem.OnCancel += delegate (GeoManufactureQueueItem e)
			{
				HideRollover();

				var index = 0;
				_faction.Manufacture.Cancel(index);

				SetupQueue();
			};

			CurrentItem.OnEnter += OnEnterSlot;
			CurrentItem.OnExit += OnExitSlot;

			// Wires the queue elements that exist under the container at startup, inactive ones
			// included because of the true argument.
			foreach (GeoManufactureQueueItem item in ItemQueueContainer.GetComponentsInChildren<GeoManufactureQueueItem>(true))
			{
				item.OnEnter += OnEnterSlot;
				item.OnExit += OnExitSlot;
				item.OnCancel += CancelItem;
				item.SendToTopHandler += SendToTopOfQueue;
			}
			// Replenish All walks every soldier; single rows use SingleItemReplenish instead.
			ReplenishAllButton.PointerClicked += ReplenishAll;

		}

		void LateUpdate()
		{
		}

		#endregion Unity Callbacks

		/// <summary>
		/// Set up the initial state of the screen with a list of the materials, resources and units
		/// </summary>
		/// <param name="context">The geo scape state of the game</param>
		/// <param name="missingItems">List of Geo Characters and missing items</param>
		public void Init(GeoscapeViewContext context, List<PostmissionReplenishManager.MissingItems> missingItems)
		{
			// The order matters: SetupQueue needs _faction, and SetupReplenishData must run before
			// RefreshItemList, because AddMissingItem reads _replenishedState by row index.
			_context = context;
			_faction = _context.ViewerFaction as GeoPhoenixFaction;
			_missingItems = missingItems;
			Tooltip.InitTooltip(_context);
			SetupQueue();
			SetupReplenishData();
			RefreshItemList();
			OnCurrentItemsChanged();
		}

		public void ShowRollover()
		{
		}
		public void HideRollover()
		{
		}

		/// <summary>
		/// Compares the items in the queue with the missing items. This is need to know what items that have been added to the queue.
		/// The state of the replenished items are saved in _replenishedState
		/// </summary>
		private void SetupReplenishData()
		{
			// Copy of the queued defs used as a multiset; each missing item below consumes at most
			// one match from it.
			List<ItemDef> manufactureDef = new List<ItemDef>(_faction.Manufacture.Queue.Count);

			foreach (var queueItem in _faction.Manufacture.Queue)
				manufactureDef.Add(queueItem.Item.RelatedItemDef);

			foreach (MissingItems mi in _missingItems)
			{
				foreach (ItemDef item in mi.MissingEquipmentItems)
				{
					// Example: queue [A] and missing equipment [A, A] give flags [true, false],
					// because the first match removes A from the copy. The flags are appended, not
					// reset, so callers clear the list first, as ReplenishAll does.
					_replenishedState.Add(manufactureDef.Contains(item));
					manufactureDef.Remove(item);
				}
				foreach (ItemDef item in mi.MissingInventoryItems)
				{
					_replenishedState.Add(manufactureDef.Contains(item));
					manufactureDef.Remove(item);
				}
				foreach (ItemDef item in mi.MissingArmourItems)
				{
					_replenishedState.Add(manufactureDef.Contains(item));
					manufactureDef.Remove(item);
				}
			}
		}

		/// <summary>
		/// Update the queue and sets the state of the current manufacture
		/// </summary>
		private void SetupQueue()
		{

			// The current-production slot is hidden when nothing is being manufactured.
			bool hasCurrent = _faction.Manufacture.Current != null;
			CurrentItem.gameObject.SetActive(hasCurrent);

			if (hasCurrent)
			{
				CurrentItem.Init(_faction.Manufacture.Current, _faction);
			}


			ItemQueueContainer.GetComponentsInChildren<GeoManufactureQueueItem>(true);
			// Gets one active queue element per order in _faction.Manufacture.Count; element i
			// then shows Queue[i].
			GeoManufactureQueueItem[] queueElements = ItemQueueContainer.EnsureActiveComponentsInContainer(ItemQueueElementPrefab, _faction.Manufacture.Count).ToArray<GeoManufactureQueueItem>();

			for (int i = 0; i < queueElements.Length; i++)
			{

				ManufactureQueueItem data = _faction.Manufacture.Queue[i];
				GeoManufactureQueueItem queueElement = queueElements[i];
				queueElement.Init(data, _faction);

				// Only elements from index 2 on are re-subscribed here. Removing each handler
				// before adding it keeps a single subscription when SetupQueue runs again.
				if (i > 1)
				{
					queueElement.OnCancel -= CancelItem;
					queueElement.OnCancel += CancelItem;


					queueElement.OnEnter -= OnEnterSlot;
					queueElement.OnEnter += OnEnterSlot;
					queueElement.OnExit -= OnExitSlot;
					queueElement.OnExit += OnExitSlot;


					queueElement.SendToTopHandler -= SendToTopOfQueue;
					queueElement.SendToTopHandler += SendToTopOfQueue;

				}

			}
		}

		private void CancelItem(GeoManufactureQueueItem item)
		{
			// The sibling index doubles as the queue index, so the element order in the container
			// must match the queue order. Moving the cancelled element to the end and hiding it
			// keeps the remaining siblings aligned with the shortened queue.
			var index = item.transform.GetSiblingIndex();
			_faction.Manufacture.Cancel(index);
			item.transform.SetAsLastSibling();
			item.gameObject.SetActive(false);
			HideRollover();
		}

		private void OnEnterSlot(IManufacturableUIElement item)
		{
			// Clears the highlight on the previous slot before marking the new one, so only one
			// slot is highlighted.
			_hoveredItem?.SetSelected(false);
			_hoveredItem = item;
			_hoveredItem?.SetSelected(true);
			ItemTooltip.enabled = true;
			Tooltip.ShowItem(item);
		}
		private void OnExitSlot(IManufacturableUIElement item)
		{
			_hoveredItem = null;
		}

		/// <summary>
		/// Marks the last hovered slot as selected again; it does nothing after OnExitSlot or
		/// RefreshItemList has cleared _hoveredItem.
		/// </summary>
		public void ResetCurrentlySelected()
		{
			_hoveredItem?.SetSelected(true);
		}


		/// <summary>
		/// Replaces a single item. If the item can't be created instantly the ui is changed to support the replacement of items.
		/// </summary>
		private void SingleItemReplenish(GeoManufactureItem item)
		{
			// An instant result means the item is already equipped, so its row is removed.
			// Otherwise the row is hidden or flagged, and the queue view is rebuilt to show the
			// new order.
			var def = item.ItemDef;
			var instantCreateDef = AddToQueue(def);
			if (instantCreateDef != null)//the item was created instantly (and equipped on the sodier)
			{
				RemoveFromList(item, true);
				RefreshItemList();

			}
			else
			{
				//the item was added to the queue and not craft instantly
				if (hideMissingWhenAddedToQueue)
				{
					RemoveFromList(item, false);
				}
				else
				{
					// Flags the row in place; RefreshItemList rebuilds the rows from the unchanged
					// _missingItems, so this row then shows as already queued.
					var index = Items.IndexOf(item);
					_replenishedState[index] = true;
				}
				RefreshItemList();
				SetupQueue();
			}
		}

		/// <returns>The item that was created instantly or null</returns> 
		private ItemDef AddToQueue(ItemDef itemDef)
		{
			var faction = _context.ViewerFaction as GeoPhoenixFaction;
			// Returns null both when manufacture is refused and when the item was queued. It
			// returns the def only when it costs 0 manufacture points, which callers treat as
			// created at once.
			var manufactureFailureReason = itemDef.CanManufacture(faction);
			if (manufactureFailureReason != ManufactureFailureReason.None)
			{
				return null;
			}
			else
			{
				faction.Manufacture.ManufactureItem(itemDef);
				if (itemDef.CostInManufacturePoints != 0)
				{
					ShowAddToQueueMessage(itemDef);
					return null;
				}
				return itemDef;
			}
		}

		/// <summary>
		/// Moves the element's order to the front of the faction queue and redraws the queue, so
		/// slot indexes match the new order.
		/// </summary>
		private void SendToTopOfQueue(GeoManufactureQueueItem element)
		{
			_faction.Manufacture.PutInFromOfQueue(element.QueueElement);
			SetupQueue();
		}

		private void ReplenishAll()
		{
			// Soldiers are removed from this copy, because removing them from _missingItems during
			// the foreach would throw.
			List<PostmissionReplenishManager.MissingItems> newList = new List<PostmissionReplenishManager.MissingItems>(_missingItems);

			foreach (MissingItems missingItems in _missingItems)
			{
				GeoCharacter geoCharacter = missingItems.Character;
				// Working copies of the soldier's current items; new items are appended to them
				// and written back with SetItems after all three lists are processed.
				List<GeoItem> armour = new List<GeoItem>(geoCharacter.ArmourItems);
				List<GeoItem> equipment = new List<GeoItem>(geoCharacter.EquipmentItems);
				List<GeoItem> inventory = new List<GeoItem>(geoCharacter.InventoryItems);

				// The loop walks the original list while items are removed from this copy.
				List<ItemDef> newEquipment = new List<ItemDef>(missingItems.MissingEquipmentItems);//keep track of missing items

				foreach (ItemDef item in missingItems.MissingEquipmentItems)
				{
					// Equipment already in the queue is skipped; the inventory and armour loops
					// below have no such check.
					var isInQueue = _faction.Manufacture.Contains(item);	
					if (!isInQueue)	//create then equip it
					{
						// Checked before AddToQueue, because its null result cannot tell a refused
						// item from a queued one.
						var canManufacture = item.CanManufacture(_faction) == ManufactureFailureReason.None;
						var instantCreateDef = AddToQueue(item);
						// A def that failed to manufacture also returns null, so it is only dropped
						// from the missing list when it could be manufactured.
						if ((hideMissingWhenAddedToQueue && canManufacture) || instantCreateDef != null) newEquipment.Remove(item);
						if (instantCreateDef != null)
						{
							// The new item is added to the soldier's copy and passed to
							// ItemStorage.RemoveItem, then the equipped message is shown.
							GeoItem newItem = new GeoItem(item);

							equipment.Add(newItem);
							_faction.ItemStorage.RemoveItem(newItem);
							ShowEquippedMessage(instantCreateDef, geoCharacter);
						}
					}
				}

				// Only items that were neither created nor removed from the list stay missing.
				missingItems.MissingEquipmentItems = newEquipment; //only keep missing items


				List<ItemDef> newInventory = new List<ItemDef>(missingItems.MissingInventoryItems);//keep track of missing items

				foreach (ItemDef item in missingItems.MissingInventoryItems)
				{
					//create then equip it
					var canManufacture = item.CanManufacture(_faction) == ManufactureFailureReason.None;
					var instantCreateDef = AddToQueue(item);
					if ((hideMissingWhenAddedToQueue && canManufacture) || instantCreateDef != null) newInventory.Remove(item);
					if (instantCreateDef != null)
					{
						GeoItem newItem = new GeoItem(item);

						inventory.Add(newItem);
						_faction.ItemStorage.RemoveItem(newItem);
						ShowEquippedMessage(instantCreateDef, geoCharacter);
					}
				}

				missingItems.MissingInventoryItems = newInventory; //only keep missing items

				List<ItemDef> newArmour = new List<ItemDef>(missingItems.MissingArmourItems);//keep track of missing items

				foreach (ItemDef item in missingItems.MissingArmourItems)
				{
					//create then equip it
					var canManufacture = item.CanManufacture(_faction) == ManufactureFailureReason.None;
					var instantCreateDef = AddToQueue(item);
					if ((hideMissingWhenAddedToQueue && canManufacture) || instantCreateDef != null) newArmour.Remove(item);
					if (instantCreateDef != null)
					{
						GeoItem newItem = new GeoItem(item);

						armour.Add(newItem);
						_faction.ItemStorage.RemoveItem(newItem);
						ShowEquippedMessage(instantCreateDef, geoCharacter);
					}


				}

				missingItems.MissingArmourItems = newArmour; //only keep missing items

				// Writes all three lists back at once, including the items added in the loops
				// above.
				geoCharacter.SetItems(armour, equipment, inventory);

				// A soldier with nothing left missing is dropped from the screen.
				if (Global.IsEmpty(missingItems.MissingEquipmentItems)
					&& Global.IsEmpty(missingItems.MissingInventoryItems)
					&& Global.IsEmpty(missingItems.MissingArmourItems)
					)
				{
					newList.Remove(missingItems);
				}
			}

			_missingItems = newList;
			// The lists and queue have changed, so the flags are rebuilt from scratch; rows whose
			// items are now queued get true.
			_replenishedState.Clear();
			SetupReplenishData();

			SetupQueue();
			RefreshItemList();
		}

		/// <summary>
		/// Removes all instances of the item from _missingItems
		/// </summary>
		/// <param name="element">item with the def to remove</param>
		/// <param name="itemInstantlyCreated">true if the item have been put onto a soldier</param>
		private void RemoveFromList(GeoManufactureItem element, bool itemInstantlyCreated)
		{
			// Only the first soldier whose lists contain the def is changed, because of the break
			// below. In each of that soldier's lists, List.Remove takes out only the first
			// occurrence.
			ItemDef itemToRemove = element.ItemDef;
			// This one instance is added to every list of the soldier that held the def.
			GeoItem newItem = new GeoItem(itemToRemove);

			MissingItems itemsToDischarge = null;

			//Remove all occurences of the the equiped item from the geocharaters
			foreach (MissingItems missingItems in _missingItems)
			{
				if (missingItems.MissingEquipmentItems.Contains(itemToRemove) ||
					missingItems.MissingInventoryItems.Contains(itemToRemove) ||
					missingItems.MissingArmourItems.Contains(itemToRemove)
					)
				{
					GeoCharacter geoChar = missingItems.Character;
					List<GeoItem> armour = new List<GeoItem>(geoChar.ArmourItems);
					List<GeoItem> equipment = new List<GeoItem>(geoChar.EquipmentItems);
					List<GeoItem> inventory = new List<GeoItem>(geoChar.InventoryItems);

					if (missingItems.MissingEquipmentItems.Contains(itemToRemove))
					{
						missingItems.MissingEquipmentItems.Remove(itemToRemove);
						if (itemInstantlyCreated) equipment.Add(newItem);
					}
					if (missingItems.MissingInventoryItems.Contains(itemToRemove))
					{
						missingItems.MissingInventoryItems.Remove(itemToRemove);
						if (itemInstantlyCreated) inventory.Add(newItem);
					}
					if (missingItems.MissingArmourItems.Contains(itemToRemove))
					{
						missingItems.MissingArmourItems.Remove(itemToRemove);
						if (itemInstantlyCreated) armour.Add(newItem);
					}


					if (itemInstantlyCreated)
					{
						_faction.ItemStorage.RemoveItem(newItem);
						ShowEquippedMessage(itemToRemove, geoChar);
					}

					geoChar.SetItems(armour, equipment, inventory);

					if (Global.IsEmpty(missingItems.MissingEquipmentItems)
						&& Global.IsEmpty(missingItems.MissingInventoryItems)
						&& Global.IsEmpty(missingItems.MissingArmourItems)
						)
					{
						itemsToDischarge = missingItems;
					}
					break; //only remove an item from one character at a time
				}
			}

			//The index will be same in Items and _replenisedState
			var index = Items.IndexOf(element);
			if (itemsToDischarge != null)//was the last item for the soldier
			{
				_replenishedState.RemoveAt(index);//next element will move to index, the size of the lists must be kept equal
				// The soldier has nothing left missing, so their header disappears on the next
				// refresh.
				_missingItems.Remove(itemsToDischarge);
			}
			else
			{
				// The soldier still has missing items, but this row is gone, so its flag is removed
				// and the next row keeps its own flag.
				_replenishedState.RemoveAt(index);
			}
		}

		/// <summary>
		/// Rebuilds every row from _missingItems and recalculates the cost totals and the Replenish
		/// All state.
		/// </summary>
		private void RefreshItemList()
		{
			_hoveredItem = null;
			ItemRollOver.enabled = false;
			Items.Clear();

			// Old headers, rows and footers are destroyed and then recreated in order: header,
			// equipment, inventory, armour, optional footer. This order keeps the flag lookup in
			// AddMissingItem aligned.
			foreach (Transform child in ItemListContainer.transform.GetChildren())
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}

			int materialsCost = 0;
			int techCost = 0;
			bool isItemMissing = false;

			foreach (var missingItems in _missingItems)
			{
				var geoChar = missingItems.Character;
				SoldierSlotController soldierSlotController = UnityEngine.Object.Instantiate(SoldierHeaderPrefab, ItemListContainer);
				soldierSlotController.SetSoldierData(missingItems.Character);
				foreach (ItemDef def in missingItems.MissingEquipmentItems)
				{
					bool addedCost = AddMissingItem(def, ref materialsCost, ref techCost);
					// The button is enabled when at least one row added a cost, meaning it is
					// neither queued nor refused for a reason other than resources.
					isItemMissing |= addedCost;
				}
				foreach (ItemDef def in missingItems.MissingInventoryItems)
				{
					bool addedCost = AddMissingItem(def, ref materialsCost, ref techCost);
					isItemMissing |= addedCost;
				}
				foreach (ItemDef def in missingItems.MissingArmourItems)
				{
					bool addedCost = AddMissingItem(def, ref materialsCost, ref techCost);
					isItemMissing |= addedCost;
				}
				if (SoldierFooterPrefab != null)
				{
					var footPanel = UnityEngine.Object.Instantiate(SoldierFooterPrefab, ItemListContainer);
				}
			}

			// The totals of all unqueued rows are checked against the wallet; for example, two
			// rows costing 20 materials each are compared as 40.
			ResourceUnit materialsRes = new ResourceUnit(ResourceType.Materials, materialsCost);
			bool canAffordMaterials = _faction.Wallet.HasResources(materialsRes);
			MaterialsResources.SetResource(materialsRes, true);
			MaterialsResources.SetAffordability(canAffordMaterials);

			ResourceUnit techRes = new ResourceUnit(ResourceType.Tech, techCost);
			bool canAffordTech = _faction.Wallet.HasResources(techRes);
			TechResources.SetResource(techRes, true);
			TechResources.SetAffordability(canAffordTech);
			ReplenishAllButton.SetEnabled(isItemMissing);
		}

		private bool AddMissingItem(ItemDef def, ref int materialsCost, ref int techCost)
		{
			GeoManufactureItem manuItem = UnityEngine.Object.Instantiate(ItemListPrefab, ItemListContainer);
			manuItem.OnEnter += OnEnterSlot;
			manuItem.OnExit += OnExitSlot;
			manuItem.OnSelected += SingleItemReplenish;
			manuItem.Init(def, _context.ViewerFaction, UIModuleManufacturing.UIMode.Manufacture);
			// Hides the parent of the quantity text, which has no use on this screen.
			manuItem.CanCraftQuantityText.transform.parent.gameObject.SetActive(false);
			Items.Add(manuItem);
			// The row was just added, so its flag sits at Items.Count - 1.
			bool alreadyInQueue = _replenishedState[Items.Count - 1];

			var isCraftable = def.CanManufacture(_faction);
			var btn = manuItem.AddToQueueButton.GetComponent<PhoenixGeneralButton>();
			if(btn!=null)
				btn.SetEnabled(isCraftable == ManufactureFailureReason.None && !alreadyInQueue);

			manuItem.AddToQueueButton.SetInteractable(isCraftable == ManufactureFailureReason.None && !alreadyInQueue);
			if (alreadyInQueue)
			{
				manuItem.ManufactureTimeText.text = AlreadyInQueueTranslation.Localize();
			}

			bool itemMissing = false;

			if (!alreadyInQueue)
			{
				// Rows that can be made, or that fail only for lack of resources, count toward the
				// totals. Rows refused for any other reason, and rows already queued, add nothing.
				if (isCraftable == ManufactureFailureReason.None || isCraftable == ManufactureFailureReason.NotEnoughResources)
				{
					materialsCost += (int)def.ManufactureMaterials;
					techCost += (int)def.ManufactureTech;
					itemMissing = true;
				}
			}
			return itemMissing;
		}
		private void OnCurrentItemsChanged()
		{
			// Highlights the first row and shows its tooltip; with no rows, the empty text shows
			// and the tooltip is hidden.
			if (Items.Count > 0)
			{
				_hoveredItem?.SetSelected(false);
				GeoManufactureItem selected = Items[0];
				OnEnterSlot(selected);
				NoItemsText.enabled = false;
				return;
			}

			NoItemsText.enabled = true;
			Tooltip.Hide();
		}

		public void OnScrollChanged(Vector2 scroll)
		{

		}

		public void ShowEquippedMessage(ItemDef def, GeoCharacter actor)
		{

			// Fills the {item} and {soldier} placeholders of the localized template.
			string message = EquippedToSoldierTranslation.Localize();
			message = message.Replace("{item}", def.GetDisplayName().Localize());
			message = message.Replace("{soldier}", actor.DisplayName);
			// The finished string is wrapped in a LocalizedTextBind and sent to the status-bar
			// log.
			var logEntry = new GeoscapeLogEntry() { Text = new LocalizedTextBind(message, true) };

			StatusBarMessagesModule.ShowEventMessage(logEntry);

		}

		public void ShowAddToQueueMessage(ItemDef def)
		{

			// Same as the equipped message, but the template has only the {item} placeholder.
			string message = AddedToQueueTranslation.Localize();
			message = message.Replace("{item}", def.GetDisplayName().Localize());
			var logEntry = new GeoscapeLogEntry() { Text = new LocalizedTextBind(message, true) };

			StatusBarMessagesModule.ShowEventMessage(logEntry);

		}
	}
}
