/*
 * Drives a soldier equipment screen: it loads item collections into six slot lists (the soldier's
 * inventory, ready and armour lists, a shared storage list, and inventory and ready lists for a
 * second soldier) and moves items between them by click, drag or double-click. Slots are wired to
 * the handlers here through SlotCountChangedHandler as lists add them, and the selected slot plus
 * the drag icon form the shared state that every handler reads. AttemptSlotSwap performs each
 * move, and the storage list is narrowed by type and class filters that DoFilter combines. Weight
 * bars, scrap and manufacture drop areas, and the character switch path also hang off this state.
 * Init must run before the lists are used, and Uninit undoes the button listeners it added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Audio;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Inventory;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
	/// <summary>
	/// Unity UI module; serialized fields below are linked in the scene, and Awake, Init, OnDisable
	/// and Uninit bracket its lifetime.
	/// </summary>
	[Serializable]
	public class UIModuleSoldierEquip : UIModuleBehavior
	{
		/// <summary>
		/// Raised by InterruptDrag after a drag is cancelled, such as by a character switch or a
		/// cancel input.
		/// </summary>
		public event Action OnDragDropInterrupted;

		/// <summary>
		/// Raised after a click or drag move succeeds, and after any double-click on an eligible
		/// item.
		/// </summary>
		public event Action OnItemsSwapped;

		/// <summary>
		/// Raised last in OnCharacterChanged, after proficiencies and filters have been refreshed
		/// for the new actor.
		/// </summary>
		public event Action OnCharacterChangedEv;

		/// <summary>
		/// Raised with the dragged item when it is dropped on the manufacture area and that area
		/// accepts it.
		/// </summary>
		public event Action<ICommonItem> OnManufactureChosen;

		/// <summary>
		/// The setter deselects the old slot before selecting the new one, so assigning the same
		/// slot again deselects and then reselects it; SlotBeginDragHandler relies on this by
		/// assigning null first.
		/// </summary>
		public UIInventorySlot SelectedSlot
		{
			get
			{
				return this._selectedSlot;
			}
			private set
			{
				if (this._selectedSlot != null)
				{
					this._selectedSlot.Deselect();
				}
				if (value != null)
				{
					value.Select();
				}
				this._selectedSlot = value;
			}
		}

		/// <summary>
		/// Built lazily and cached on first read, so assigning a different list to one of the six
		/// fields afterwards is not reflected here.
		/// </summary>
		public UIInventoryList[] AllLists
		{
			get
			{
				UIInventoryList[] allLists;
				if ((allLists = this._allLists) == null)
				{
					allLists = (this._allLists = new UIInventoryList[]
					{
						this.InventoryList,
						this.ReadyList,
						this.ArmorList,
						this.StorageList,
						this.SecondaryInventoryList,
						this.SecondaryReadyList
					});
				}
				return allLists;
			}
		}

		/// <summary>
		/// Looked up with GetComponent on every access rather than cached.
		/// </summary>
		private InventorySound InventorySound
		{
			get
			{
				return base.GetComponent<InventorySound>();
			}
		}

		/// <summary>
		/// Stores the manufacturable items and the callback used by RequestItemManufacture, then
		/// either turns the slot side buttons off or turns them on. The off path runs only when a
		/// null list arrives and side buttons are currently recorded; in every other case the
		/// button set is rebuilt.
		/// </summary>
		public void SetManufacturableItems(List<IManufacturable> manufacturableItems, UIModuleSoldierEquip.ItemManufactureRequest requestCallback)
		{
			this._manufacturableItems = manufacturableItems;
			this.ManufactureRequestHandler = requestCallback;
			if (manufacturableItems == null && this._sideButtonSlots != null && this._sideButtonSlots.Any<UIInventorySlot>())
			{
				using (List<UIInventorySlot>.Enumerator enumerator = this._sideButtonSlots.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						UIInventorySlot sideButtonSlot = enumerator.Current;
						// Turn off each button that was turned on earlier, then forget the set so
						// the next call rebuilds it.
						sideButtonSlot.SideButton.SetSideButtonState(false, sideButtonSlot, this, null);
					}
					this._sideButtonSlots = null;
					return;
				}
			}
			// Every ready slot gets a side button, and only armour slots that carry a
			// UIInventoryLink component do.
			this._sideButtonSlots = new List<UIInventorySlot>();
			foreach (UIInventorySlot readySlot in this.ReadyList.Slots)
			{
				readySlot.SideButton.SetSideButtonState(true, readySlot, this, this._wallet);
				this._sideButtonSlots.Add(readySlot);
				// Removing before adding keeps exactly one StorageChanged subscription per button
				// when this method is called repeatedly.
				this.StorageList.OnSlotItemChanged -= readySlot.SideButton.StorageChanged;
				this.StorageList.OnSlotItemChanged += readySlot.SideButton.StorageChanged;
			}
			foreach (UIInventorySlot armorSlot in this.ArmorList.Slots)
			{
				if (!(armorSlot.GetComponent<UIInventoryLink>() == null))
				{
					armorSlot.SideButton.SetSideButtonState(true, armorSlot, this, this._wallet);
					this._sideButtonSlots.Add(armorSlot);
					this.StorageList.OnSlotItemChanged -= armorSlot.SideButton.StorageChanged;
					this.StorageList.OnSlotItemChanged += armorSlot.SideButton.StorageChanged;
				}
			}
		}

		/// <summary>
		/// Cached animator is passed to each list's Init by UpdateData; the type filter buttons are
		/// wired once here and never unwired.
		/// </summary>
		private void Awake()
		{
			this._animator = base.GetComponent<Animator>();
			this.CloseScrapButton.onClick.AddListener(new UnityAction(this.HideScrapDialog));
			this.ManufactureItemArea.OnSelectedHandlers.AddUnique(new UIInventoryDropArea.AreaEventHandler(this.AreaSelected), 0);
			this.ScrapItemArea.OnSelectedHandlers.AddUnique(new UIInventoryDropArea.AreaEventHandler(this.AreaSelected), 0);
			// Marks this drop area as the scrap target.
			this.ScrapItemArea.IsScrap = true;
			this.SetupTypeFilters();
		}

		/// <summary>
		/// Unhooks the four slot handlers from every slot and the slot-count handler from each
		/// list, undoing what InitList and SlotCountChangedHandler added.
		/// </summary>
		private void OnDisable()
		{
			foreach (UIInventorySlot slot in UIInventoryUtils.AllSlots(this.AllLists))
			{
				slot.OnSelectedHandlers.Remove(new UIInventorySlot.SlotEventHandler(this.SlotSelectedHandler));
				slot.OnDoubleclickHandlers.Remove(new UIInventorySlot.SlotEventHandler(this.SlotDoubleclickHandler));
				slot.OnBeginDragHandlers.Remove(new UIInventorySlot.EventDataHandler(this.SlotBeginDragHandler));
				slot.OnEndDragHandlers.Remove(new UIInventorySlot.EventDataHandler(this.SlotEndDragHandler));
			}
			if (this.InventoryList != null)
			{
				this.InventoryList.OnSlotCountChanged -= this.SlotCountChangedHandler;
			}
			if (this.ReadyList != null)
			{
				this.ReadyList.OnSlotCountChanged -= this.SlotCountChangedHandler;
			}
			if (this.ArmorList != null)
			{
				this.ArmorList.OnSlotCountChanged -= this.SlotCountChangedHandler;
			}
			if (this.StorageList != null)
			{
				this.StorageList.OnSlotCountChanged -= this.SlotCountChangedHandler;
			}
			if (this.SecondaryInventoryList != null)
			{
				this.SecondaryInventoryList.OnSlotCountChanged -= this.SlotCountChangedHandler;
			}
			if (this.SecondaryReadyList != null)
			{
				this.SecondaryReadyList.OnSlotCountChanged -= this.SlotCountChangedHandler;
			}
		}

		/// <summary>
		/// Prepares the module for a new session: it clears any selection, stores the wallet used
		/// by the side buttons and dialogs, hooks each list, hides both dialogs and both drop
		/// areas, and resets the storage type filter to "all".
		/// </summary>
		public void Init(Wallet wallet, Base.Input.InputController input)
		{
			this.DeselectSlot();
			this._wallet = wallet;
			this.InventoryTooltip.InitTooltip(input, this);
			this.StorageList.ScrollController.Init(input);
			// InitList adds the slot-count handler without removing it first; OnDisable is what
			// removes it, which keeps a single subscription across Init calls.
			this.InitList(this.InventoryList);
			this.InitList(this.ReadyList);
			this.InitList(this.ArmorList);
			this.InitList(this.StorageList);
			this.InitList(this.SecondaryInventoryList);
			this.InitList(this.SecondaryReadyList);
			this.ManufactureDialog.Hide();
			this.ScrapDialog.Hide();
			this.ItemDragIcon.OnMenuEnter();
			this.StorageList.IsStorage = true;
			// Only the type filter field and button state are reset; DoFilter is not run here, so
			// the storage list keeps whatever filter it last had until a filter button or
			// SetupClassFilters applies a new one.
			this._typeFilter = null;
			this.AllTypeFilterButton.TabbingControl.SelectedButton = this.AllTypeFilterButton;
			this.ManufactureItemArea.gameObject.SetActive(false);
			this.ScrapItemArea.gameObject.SetActive(false);
		}

		/// <summary>
		/// Each component is null-checked because it may already be destroyed during teardown.
		/// </summary>
		public void Uninit()
		{
			GeoInventoryManufacture manufactureDialog = this.ManufactureDialog;
			if (manufactureDialog != null)
			{
				manufactureDialog.Hide();
			}
			GeoInventoryScrap scrapDialog = this.ScrapDialog;
			if (scrapDialog != null)
			{
				scrapDialog.Hide();
			}
			UIInventoryTooltip inventoryTooltip = this.InventoryTooltip;
			if (inventoryTooltip != null)
			{
				inventoryTooltip.Uninit();
			}
			// Passing null clears compatibility highlighting on all lists.
			this.UpdateCompatibility(null);
			// Removes the class filter listeners that SetClassFilterButtons registered, and clears
			// the map so they are added again next time.
			using (Dictionary<ToggleButton, UnityAction>.Enumerator enumerator = this._buttonToActionDictionary.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<ToggleButton, UnityAction> buttonAction = enumerator.Current;
					buttonAction.Key.BaseButton.onClick.RemoveListener(buttonAction.Value);
				}
			}
			this._buttonToActionDictionary.Clear();
		}

		/// <summary>
		/// Chooses which slider RefreshPrimarySoldierWeight fills. Only the chosen slider is
		/// switched on here; the other stays as it was unless it appears in one of the two object
		/// lists.
		/// </summary>
		public void SetCompactMode(bool useCompactMode)
		{
			if (useCompactMode)
			{
				this._primarySoldierSlider = this.CompactWeightSlider;
			}
			else
			{
				this._primarySoldierSlider = this.WeightSlider;
			}
			foreach (GameObject compactItem in this.ItemsShownWhenCompact)
			{
				compactItem.SetActive(useCompactMode);
			}
			foreach (GameObject nonCompactItem in this.ItemsShownWhenNotCompact)
			{
				nonCompactItem.SetActive(!useCompactMode);
			}
			this._primarySoldierSlider.gameObject.SetActive(true);
		}

		/// <summary>
		/// Used as the armour weight in GetPrimaryWeight only when ArmorList has no items loaded.
		/// </summary>
		public void SetPrimaryCharacterArmorWeight(int primaryArmorWeight)
		{
			this._primaryCharacterArmorWeight = primaryArmorWeight;
		}

		/// <summary>
		/// Always added to the second soldier's weight in GetSecondaryWeight.
		/// </summary>
		public void SetSecondaryCharacterArmorWeight(int secondaryArmorWeight)
		{
			this._secondaryCharacterArmorWeight = secondaryArmorWeight;
		}

		/// <summary>
		/// Null lists are skipped, so a screen without the secondary lists still initialises.
		/// </summary>
		private void InitList(UIInventoryList list)
		{
			if (list == null)
			{
				return;
			}
			list.OnSlotCountChanged += this.SlotCountChangedHandler;
			// The sound handlers are removed before being added so repeated Init calls do not make
			// each sound play more than once.
			list.OnItemLoaded -= this.InventorySound.OnItemLoaded;
			list.OnItemLoaded += this.InventorySound.OnItemLoaded;
			list.OnItemUnloaded -= this.InventorySound.OnItemUnloaded;
			list.OnItemUnloaded += this.InventorySound.OnItemUnloaded;
		}

		/// <summary>
		/// Each argument left null leaves that list untouched; a given collection replaces the list
		/// contents through Deinit and then Init.
		/// </summary>
		public void UpdateData(IEnumerable<ICommonItem> inventory = null, IEnumerable<ICommonItem> ready = null, IEnumerable<ICommonItem> armour = null, IEnumerable<ICommonItem> storage = null)
		{
			if (inventory != null)
			{
				UIInventoryList inventoryList = this.InventoryList;
				if (inventoryList != null)
				{
					inventoryList.Deinit();
				}
				UIInventoryList inventoryList2 = this.InventoryList;
				if (inventoryList2 != null)
				{
					inventoryList2.Init(inventory, this._animator);
				}
			}
			if (ready != null)
			{
				UIInventoryList readyList = this.ReadyList;
				if (readyList != null)
				{
					readyList.Deinit();
				}
				UIInventoryList readyList2 = this.ReadyList;
				if (readyList2 != null)
				{
					readyList2.Init(ready, this._animator);
				}
			}
			if (armour != null)
			{
				UIInventoryList armorList = this.ArmorList;
				if (armorList != null)
				{
					armorList.Deinit();
				}
				// Copied so the caller's collection is not reordered.
				List<ICommonItem> sortedArmour = new List<ICommonItem>(armour);
				// Orders non-mount items before body-mounted ones; items within each group compare
				// equal. List.Sort is not stable, so order inside a group may change. Example:
				// [mount A, helmet, mount B] becomes helmet first, then the two mounts in either
				// order.
				sortedArmour.Sort(delegate(ICommonItem x, ICommonItem y)
				{
					bool xIsMount = this.IsMount(x.ItemDef);
					bool yIsMount = this.IsMount(y.ItemDef);
					if (xIsMount && yIsMount)
					{
						return 0;
					}
					if (!xIsMount && !yIsMount)
					{
						return 0;
					}
					if (xIsMount && !yIsMount)
					{
						return 1;
					}
					return -1;
				});
				UIInventoryList armorList2 = this.ArmorList;
				if (armorList2 != null)
				{
					armorList2.Init(sortedArmour, this._animator);
				}
			}
			if (storage != null)
			{
				UIInventoryList storageList = this.StorageList;
				if (storageList != null)
				{
					storageList.Deinit();
				}
				UIInventoryList storageList2 = this.StorageList;
				if (storageList2 != null)
				{
					storageList2.Init(storage, this._animator);
				}
			}
		}

		public void UpdateSecondaryData(IEnumerable<ICommonItem> inventory = null, IEnumerable<ICommonItem> ready = null)
		{
			if (inventory != null)
			{
				UIInventoryList secondaryInventoryList = this.SecondaryInventoryList;
				if (secondaryInventoryList != null)
				{
					secondaryInventoryList.Deinit();
				}
				UIInventoryList secondaryInventoryList2 = this.SecondaryInventoryList;
				if (secondaryInventoryList2 != null)
				{
					secondaryInventoryList2.Init(inventory, this._animator);
				}
			}
			if (ready != null)
			{
				UIInventoryList secondaryReadyList = this.SecondaryReadyList;
				if (secondaryReadyList != null)
				{
					secondaryReadyList.Deinit();
				}
				UIInventoryList secondaryReadyList2 = this.SecondaryReadyList;
				if (secondaryReadyList2 != null)
				{
					secondaryReadyList2.Init(ready, this._animator);
				}
			}
		}

		public bool IsSoldierEquipmentSlot(UIInventorySlot slot)
		{
			// True for any slot that is not in the StorageList, and also for slots in
			// SecondaryInventoryList.
			return !this.StorageList.Slots.Contains(slot) || this.SecondaryInventoryList.Slots.Contains(slot);
		}

		/// <summary>
		/// The one computed weight is written to both the normal and the compact text, and to
		/// whichever slider SetCompactMode chose; before that call the slider is null and is
		/// skipped.
		/// </summary>
		public void RefreshPrimarySoldierWeight(int maxWeight)
		{
			int primaryWeight = this.GetPrimaryWeight();
			this.RefreshWeightSlider(this.WeightLimitTextComp, this._primarySoldierSlider, primaryWeight, maxWeight);
			this.RefreshWeightSlider(this.CompactWeightLimit, this._primarySoldierSlider, primaryWeight, maxWeight);
		}

		/// <summary>
		/// Keeps its own copy of the actor tags, so later changes to the actor's list do not affect
		/// proficiency marks until this is called again; new slots read this copy in
		/// SlotCountChangedHandler.
		/// </summary>
		public void RefreshProficiencies(GameTagsList actorTags)
		{
			this._characterProficiencies = new GameTagsList(actorTags);
			foreach (UIInventorySlot slot in this.InventoryList.Slots)
			{
				slot.RefreshProficiencies(this._characterProficiencies, this.AllClassesTag);
			}
			foreach (UIInventorySlot slot in this.ReadyList.Slots)
			{
				slot.RefreshProficiencies(this._characterProficiencies, this.AllClassesTag);
			}
			foreach (UIInventorySlot slot in this.ArmorList.Slots)
			{
				slot.RefreshProficiencies(this._characterProficiencies, this.AllClassesTag);
			}
			foreach (UIInventorySlot slot in this.SecondaryInventoryList.Slots)
			{
				slot.RefreshProficiencies(this._characterProficiencies, this.AllClassesTag);
			}
			foreach (UIInventorySlot slot in this.SecondaryReadyList.Slots)
			{
				slot.RefreshProficiencies(this._characterProficiencies, this.AllClassesTag);
			}
			foreach (UIInventorySlot slot in this.StorageList.Slots)
			{
				slot.RefreshProficiencies(this._characterProficiencies, this.AllClassesTag);
			}
		}

		public void RefreshSecondarySoldierWeight(int maxWeight)
		{
			int secondaryWeight = this.GetSecondaryWeight();
			this.RefreshWeightSlider(this.SecondaryWeightLimit, this.SecondaryWeightSlider, secondaryWeight, maxWeight);
		}

		/// <summary>
		/// Writes "&lt;weight label&gt; current/max" and sets the bar to current/max, capped at 1
		/// with a warning colour when over the limit. Example: 30 of 25 gives 1.2, overweight, so
		/// the fill is 1 and the warning shows. With a max of 0 and a positive weight the item is
		/// overweight, so the fill is also 1.
		/// </summary>
		private void RefreshWeightSlider(Text weightText, Slider weightSlider, int currentWeight, int maxWeight)
		{
			bool overweight = currentWeight > maxWeight;
			float fill = (float)currentWeight / maxWeight;
			if (overweight)
			{
				fill = 1f;
			}
			if (weightText != null)
			{
				// Both text and slider fill are expected to carry a UIColorController.
				UIColorController textColor = weightText.GetComponent<UIColorController>();
				weightText.text = string.Format("{0} {1}/{2}", this.WeightString.Localize(null), currentWeight, maxWeight);
				textColor.SetWarningActive(overweight, false);
			}
			if (weightSlider != null)
			{
				UIColorController fillColor = weightSlider.fillRect.GetComponent<UIColorController>();
				weightSlider.value = fill;
				fillColor.SetWarningActive(overweight, false);
			}
		}

		public int GetStorage()
		{
			return this.StorageList.GetTotalItemStorage();
		}

		/// <summary>
		/// RefreshWeightSlider sets the bar and warning colour, and its text is then overwritten
		/// with the storage string, whose {used} and {total} markers are replaced. Example: used 40
		/// and total 50 give a 0.8 bar, no warning, and the storage text with 40 and 50 filled in.
		/// </summary>
		public void SetStorage(int used, int total)
		{
			this.RefreshWeightSlider(this.StorageLimitTextComp, this.StoresWeightSlider, used, total);
			string storageText = this.StorageString.Localize(null);
			storageText = storageText.Replace("{used}", used.ToString());
			storageText = storageText.Replace("{total}", total.ToString());
			this.StorageLimitTextComp.text = storageText;
			// The storage restriction gets the new limit and becomes the storage list's filter.
			this.StorageRestriction.SetStorageLimit(total);
			this.StorageList.InventoryListFilter = this.StorageRestriction;
		}

		/// <summary>
		/// Returns at once when nothing is selected, so in that case the drop areas and scrap
		/// dialog are not hidden here.
		/// </summary>
		public void DeselectSlot()
		{
			if (this.SelectedSlot == null)
			{
				return;
			}
			this.SelectedSlot = null;
			this.UpdateCompatibility(null);
			// Clears the Unity UI focus so no slot stays highlighted as the current selection.
			EventSystem.current.SetSelectedGameObject(null);
			this.ManufactureItemArea.gameObject.SetActive(false);
			this.ScrapItemArea.gameObject.SetActive(false);
			this.ScrapDialog.Hide();
		}

		/// <summary>
		/// Sets up the first actor without the drag cancellation, dialog hiding, filter reset or
		/// event that OnCharacterChanged performs.
		/// </summary>
		public void SetInitialCharacter(ICommonActor newCharacter)
		{
			this._selectedCharacter = newCharacter;
			this.RefreshProficiencies(newCharacter.GameTags);
			this.ReadyList.ActorHasLostHand = newCharacter.HasLostHandStatus();
		}

		/// <summary>
		/// Closes dialogs and ends any drag or selection before switching actors, so no move can
		/// carry over onto the new actor's lists.
		/// </summary>
		public void OnCharacterChanged(ICommonActor newCharacter)
		{
			this.ManufactureDialog.Hide();
			this.ScrapDialog.Hide();
			if (this.ItemDragIcon.IsBeingDragged())
			{
				this.InterruptDrag();
			}
			else
			{
				this.DeselectSlot();
			}
			this._selectedCharacter = newCharacter;
			// The class filter is reset to the new actor's classes only when not every class is
			// selected; when all are selected, the filter is kept as is.
			if (this._filterCharacterSpecializations.Count != this._classFilter.Count && this._selectedCharacter != null)
			{
				this._classFilter = this._selectedCharacter.GameTags.OfType<ClassTagDef>().ToList<ClassTagDef>();
				this.SetClassFilterButtons();
				this.DoFilter();
			}
			this.RefreshProficiencies(newCharacter.GameTags);
			this.ReadyList.ActorHasLostHand = newCharacter.HasLostHandStatus();
			Action onCharacterChangedEv = this.OnCharacterChangedEv;
			if (onCharacterChangedEv == null)
			{
				return;
			}
			onCharacterChangedEv();
		}

		/// <summary>
		/// Sums the items in the inventory, ready and armour lists; when the armour list has no
		/// items loaded, the stored armour weight is used instead.
		/// </summary>
		private int GetPrimaryWeight()
		{
			int weight = this.InventoryList.GetTotalItemWeight();
			weight += this.ReadyList.GetTotalItemWeight();
			if (this.ArmorList.UnfilteredItems != null)
			{
				weight += this.ArmorList.GetTotalItemWeight();
			}
			else
			{
				weight += this._primaryCharacterArmorWeight;
			}
			return weight;
		}

		private int GetSecondaryWeight()
		{
			return this.SecondaryInventoryList.GetTotalItemWeight() + this.SecondaryReadyList.GetTotalItemWeight() + this._secondaryCharacterArmorWeight;
		}

		/// <summary>
		/// Asks each list to highlight slots compatible with the given slot, or clears the
		/// highlights for null. Armour and secondary lists are updated only while active, and
		/// nothing happens while AutoUpdateCompatibility is off.
		/// </summary>
		private void UpdateCompatibility(UIInventorySlot slot)
		{
			if (!this.AutoUpdateCompatibility)
			{
				return;
			}
			this.InventoryList.UpdateCompatibility(slot, this.ShowAllCompatibleSlotsOnDragging);
			this.ReadyList.UpdateCompatibility(slot, this.ShowAllCompatibleSlotsOnDragging);
			if (this.ArmorList.isActiveAndEnabled)
			{
				this.ArmorList.UpdateCompatibility(slot, this.ShowAllCompatibleSlotsOnDragging);
			}
			this.StorageList.UpdateCompatibility(slot, this.ShowAllCompatibleSlotsOnDragging);
			if (this.SecondaryInventoryList.isActiveAndEnabled)
			{
				this.SecondaryInventoryList.UpdateCompatibility(slot, this.ShowAllCompatibleSlotsOnDragging);
			}
			if (this.SecondaryReadyList.isActiveAndEnabled)
			{
				this.SecondaryReadyList.UpdateCompatibility(slot, this.ShowAllCompatibleSlotsOnDragging);
			}
		}

		/// <summary>
		/// False when there is no list or it is empty; otherwise the ItemDef is looked up directly
		/// in the manufacturable list.
		/// </summary>
		public bool CanManufacture(ItemDef itemDef)
		{
			if (this._manufacturableItems == null)
			{
				return false;
			}
			if (!this._manufacturableItems.Any<IManufacturable>())
			{
				return false;
			}
			IManufacturable item = itemDef;
			return this._manufacturableItems.Contains(item);
		}

		/// <summary>
		/// Opens the manufacture dialog for the selected slot's item, passing its first compatible
		/// ammunition or null when it has none; a slot must be selected.
		/// </summary>
		public void ManufactureItemDialogHandler()
		{
			TacticalItemDef ammunition = this.SelectedSlot.Item.ItemDef.CompatibleAmmunition.FirstOrDefault<TacticalItemDef>();
			this.ManufactureDialog.Show(this.SelectedSlot.Item.ItemDef, this._wallet, ammunition);
		}

		/// <summary>
		/// Handles one cancel step in priority order: manufacture dialog, then scrap dialog (also
		/// clearing the selection), then an active drag or selection. Returns true when the input
		/// was used.
		/// </summary>
		public bool OnCancelInputHandler()
		{
			if (this.ManufactureDialog.isActiveAndEnabled)
			{
				this.ManufactureDialog.Hide();
				return true;
			}
			if (this.ScrapDialog.isActiveAndEnabled)
			{
				this.ScrapDialog.Hide();
				this.DeselectSlot();
				return true;
			}
			if (this.SelectedSlot != null)
			{
				if (this.ItemDragIcon.IsBeingDragged())
				{
					this.InterruptDrag();
				}
				else
				{
					this.DeselectSlot();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Requires a selected slot; the storage list is passed as the list to load ammunition
		/// from.
		/// </summary>
		public void ReloadItemHandler()
		{
			this.StorageList.TryLoadAmmo(this.SelectedSlot.Item, this.SelectedSlot, this.StorageList);
		}

		/// <summary>
		/// Looks in the inventory list before the ready list; returns null when neither has room.
		/// </summary>
		public UIInventorySlot FindFirstCompatibleSlotOnSoldier(ItemDef itemDef)
		{
			UIInventorySlot compatibleSlot = this.InventoryList.GetFirstAvailableSlot(itemDef, false);
			if (compatibleSlot == null)
			{
				compatibleSlot = this.ReadyList.GetFirstAvailableSlot(itemDef, false);
			}
			return compatibleSlot;
		}

		/// <summary>
		/// Click handler. With nothing selected, an empty slot only updates highlights and an
		/// occupied slot starts a click-drag. During a drag, clicking the source slot cancels it
		/// and clicking any other slot drops the item there. With a selection and no drag, the move
		/// is tried directly.
		/// </summary>
		private void SlotSelectedHandler(UIInventorySlot destinationSlot)
		{
			if (this.SelectedSlot == null && destinationSlot.Empty)
			{
				if (!destinationSlot.Disabled)
				{
					this.UpdateCompatibility(destinationSlot);
				}
				return;
			}
			if (this.SelectedSlot == null && !destinationSlot.Empty && !this.ItemDragIcon.IsBeingDragged())
			{
				// Items tagged with AnuMutationTag cannot be picked up by click.
				GameTagDef anuMutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
				if (destinationSlot.Item.ItemDef.Tags.Contains(anuMutationTag))
				{
					return;
				}
				if (!destinationSlot.Disabled)
				{
					this.UpdateCompatibility(destinationSlot);
					// Null event data marks a click pick-up, not a pointer drag.
					this.SlotBeginDragHandler(destinationSlot, null);
				}
				return;
			}
			else
			{
				if (this.ItemDragIcon.IsBeingDragged())
				{
					if (this.SelectedSlot == destinationSlot)
					{
						this.InterruptDrag();
						return;
					}
					// When nothing is selected but the icon is dragging, this call receives a null
					// source and returns without doing anything.
					this.SlotEndDragHandler(this.SelectedSlot, destinationSlot);
					return;
				}
				else
				{
					this.TryMoveItem(this.SelectedSlot, destinationSlot);
				}
				return;
			}
		}

		/// <summary>
		/// With both slots given, swaps from the current selection and refreshes the source on
		/// failure. With either slot missing, the destination becomes the selection if it is
		/// usable, otherwise the selection is cleared. Callers pass the selected slot or the
		/// dragged slot, which SlotBeginDragHandler has already made the selection.
		/// </summary>
		private void TryMoveItem(UIInventorySlot source, UIInventorySlot destinationSlot)
		{
			bool swapped = false;
			if (source != null && destinationSlot != null)
			{
				swapped = this.AttemptSlotSwap(this.SelectedSlot, destinationSlot);
				if (!swapped)
				{
					source.UpdateItem();
				}
			}
			else
			{
				this.SelectedSlot = ((destinationSlot == null || destinationSlot.Disabled || destinationSlot.Empty) ? null : destinationSlot);
			}
			if (swapped)
			{
				this.SelectedSlot = null;
				Action onItemsSwapped = this.OnItemsSwapped;
				if (onItemsSwapped != null)
				{
					onItemsSwapped();
				}
			}
			// Highlights and UI focus follow whatever selection is left.
			this.UpdateCompatibility(this.SelectedSlot);
			EventSystem.current.SetSelectedGameObject((null != this.SelectedSlot) ? this.SelectedSlot.gameObject : null);
		}

		/// <summary>
		/// Double-click moves an item to a default destination picked by HandleDoubleclickOnSlot;
		/// an empty slot only updates highlights.
		/// </summary>
		private void SlotDoubleclickHandler(UIInventorySlot destinationSlot)
		{
			if (this.SelectedSlot == null && destinationSlot.Empty)
			{
				if (!destinationSlot.Disabled)
				{
					this.UpdateCompatibility(destinationSlot);
				}
				return;
			}
			if (!destinationSlot.Empty && this.HandleDoubleclickOnSlot(destinationSlot))
			{
				this.SelectedSlot = null;
				Action onItemsSwapped = this.OnItemsSwapped;
				if (onItemsSwapped != null)
				{
					onItemsSwapped();
				}
			}
			this.UpdateCompatibility(this.SelectedSlot);
			EventSystem.current.SetSelectedGameObject((null != this.SelectedSlot) ? this.SelectedSlot.gameObject : null);
		}

		/// <summary>
		/// Moves the source item into the destination, and whatever it displaces into the source
		/// list; returns false and clears the selection when either list refuses. Example: a stack
		/// of 5 in a stacking list dragged onto a non-stacking slot holding another item moves one
		/// unit, leaves 4 behind, and sends the displaced item back to the source list, into a
		/// matching stack if one exists.
		/// </summary>
		private bool AttemptSlotSwap(UIInventorySlot sourceSlot, UIInventorySlot destinationSlot)
		{
			UIInventoryList sourceList = sourceSlot.ParentList;
			UIInventoryList destinationList = destinationSlot.ParentList;
			ICommonItem movedItem = sourceSlot.Item;
			// A non-stacking list takes a single unit, so a fresh item of the same def with count
			// 1 is moved instead of the whole stack.
			if (!destinationList.AllowStacking && !movedItem.CommonItemData.IsSingle())
			{
				movedItem = new GeoItem(movedItem.ItemDef, 1, -1, null);
			}
			if (!destinationList.CanAddItem(movedItem, destinationSlot))
			{
				this.DeselectSlot();
				return false;
			}
			ICommonItem displacedItem = destinationSlot.Item;
			// Same def in a stacking list merges, so nothing is displaced.
			if (displacedItem != null && destinationList.AllowStacking && displacedItem.ItemDef == movedItem.ItemDef)
			{
				displacedItem = null;
			}
			else if (displacedItem != null && !destinationList.AllowStacking && displacedItem.ItemDef == movedItem.ItemDef)
			{
				// Same def in a non-stacking list is placed in that list's first free slot
				// instead. The move fails when that slot is the destination itself or is occupied;
				// when no slot is found, the item is swapped normally.
				UIInventorySlot firstAvailableSlot = destinationList.GetFirstAvailableSlot(displacedItem, false);
				if (firstAvailableSlot != null)
				{
					if (destinationSlot == firstAvailableSlot || !firstAvailableSlot.Empty)
					{
						this.DeselectSlot();
						return false;
					}
					destinationSlot = firstAvailableSlot;
					displacedItem = null;
				}
			}
			// The source list may not stack either, so only one unit of a displaced stack goes
			// back.
			if (displacedItem != null && !sourceList.AllowStacking && !displacedItem.CommonItemData.IsSingle())
			{
				displacedItem = displacedItem.GetSingleItem();
			}
			// Both lists are checked before anything is removed, so a refused swap leaves both
			// lists unchanged.
			if (displacedItem != null && !sourceList.CanAddItem(displacedItem, sourceSlot))
			{
				this.DeselectSlot();
				return false;
			}
			sourceList.RemoveItem(movedItem, sourceSlot);
			if (displacedItem != null)
			{
				destinationList.RemoveItem(displacedItem, destinationSlot);
				// A slot that still holds a different def after removal is dropped, so AddItem is
				// not pointed at an occupied slot.
				if (destinationSlot.Item != null && destinationSlot.Item.ItemDef != movedItem.ItemDef)
				{
					destinationSlot = null;
				}
				if (sourceSlot.Item != null && sourceSlot.Item.ItemDef != displacedItem.ItemDef)
				{
					sourceSlot = null;
				}
				// In a stacking source list, the displaced item prefers a slot already holding the
				// same kind.
				if (sourceList.AllowStacking)
				{
					UIInventorySlot stackSlot = sourceList.GetFirstAvailableSlot(displacedItem, true);
					if (stackSlot != null)
					{
						sourceSlot = stackSlot;
					}
				}
				sourceList.AddItem(displacedItem, sourceSlot, destinationList);
			}
			destinationList.AddItem(movedItem, destinationSlot, sourceList);
			return true;
		}

		/// <summary>
		/// Returns false for an empty slot, or for an AnuMutationTag item outside storage.
		/// Otherwise it returns true whether or not a target was found or the swap worked, so the
		/// caller then clears the selection and raises OnItemsSwapped.
		/// </summary>
		private bool HandleDoubleclickOnSlot(UIInventorySlot clickedSlot)
		{
			if (clickedSlot.Empty)
			{
				return false;
			}
			UIInventoryList parentList = clickedSlot.ParentList;
			GameTagDef anuMutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
			if (clickedSlot.Item.ItemDef.Tags.Contains(anuMutationTag) && parentList != this.StorageList)
			{
				return false;
			}
			// From the soldier's own lists, the second soldier is tried first and storage second.
			if (parentList == this.ReadyList || parentList == this.ArmorList || parentList == this.InventoryList)
			{
				UIInventorySlot targetSlot = this.FindSecondActorAvailableSlot(clickedSlot);
				if (targetSlot == null)
				{
					targetSlot = this.StorageList.GetFirstAvailableSlot(clickedSlot.Item, false);
				}
				if (targetSlot != null)
				{
					this.AttemptSlotSwap(clickedSlot, targetSlot);
				}
			}
			else
			{
				// From storage or the secondary lists: ready, then armour when active, then
				// inventory, then the second soldier.
				UIInventorySlot targetSlot = this.ReadyList.GetFirstAvailableSlot(clickedSlot.Item, false);
				if (targetSlot == null && this.ArmorList.isActiveAndEnabled)
				{
					targetSlot = this.ArmorList.GetFirstAvailableSlot(clickedSlot.Item, false);
				}
				if (targetSlot == null)
				{
					targetSlot = this.InventoryList.GetFirstAvailableSlot(clickedSlot.Item, false);
				}
				if (targetSlot == null)
				{
					targetSlot = this.FindSecondActorAvailableSlot(clickedSlot);
				}
				if (targetSlot != null)
				{
					this.AttemptSlotSwap(clickedSlot, targetSlot);
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null when there is no secondary inventory list or it has no items loaded;
		/// otherwise the inventory list is tried before the ready list.
		/// </summary>
		private UIInventorySlot FindSecondActorAvailableSlot(UIInventorySlot clickedSlot)
		{
			if (this.SecondaryInventoryList == null || this.SecondaryInventoryList.UnfilteredItems == null)
			{
				return null;
			}
			UIInventorySlot availableSlot = this.SecondaryInventoryList.GetFirstAvailableSlot(clickedSlot.Item, false);
			if (availableSlot == null)
			{
				availableSlot = this.SecondaryReadyList.GetFirstAvailableSlot(clickedSlot.Item, false);
			}
			return availableSlot;
		}

		/// <summary>
		/// Starts a drag from a pointer or a click. It selects the slot, highlights compatible
		/// slots, shows the drag icon and plays the pick-up sound, and shows the scrap and
		/// manufacture areas when manufacturing is on and items are manufacturable.
		/// </summary>
		private void SlotBeginDragHandler(UIInventorySlot slot, PointerEventData eventData)
		{
			if (slot.Empty)
			{
				return;
			}
			GameTagDef anuMutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
			if (slot.Item.ItemDef.Tags.Contains(anuMutationTag))
			{
				return;
			}
			if (eventData != null)
			{
				// Stops Unity from also treating the pointer release at the end of this drag as a
				// click on the slot.
				eventData.eligibleForClick = false;
			}
			this.SelectedSlot = null;
			this.SelectedSlot = slot;
			this.UpdateCompatibility(this.SelectedSlot);
			EventSystem.current.SetSelectedGameObject((null != this.SelectedSlot) ? this.SelectedSlot.gameObject : null);
			this.ItemDragIcon.BeginDrag(slot);
			this.InventorySound.OnItemPickedUp(slot.Item);
			if (this.ManufactureEnabled)
			{
				List<IManufacturable> manufacturableItems = this._manufacturableItems;
				if (manufacturableItems != null && manufacturableItems.Any<IManufacturable>())
				{
					this.ManufactureItemArea.gameObject.SetActive(true);
					// The manufacture area accepts only manufacturable defs, while the scrap area
					// always accepts.
					this.ManufactureItemArea.CanAcceptItem = this.CanManufacture(slot.Item.ItemDef);
					this.ManufactureItemArea.InitForItem(slot.Item);
					this.ScrapItemArea.CanAcceptItem = true;
					this.ScrapItemArea.gameObject.SetActive(true);
					this.ScrapItemArea.InitForItem(slot.Item);
				}
			}
		}

		/// <summary>
		/// Pointer end-drag: a drop area under the cursor takes priority over a slot; the slot
		/// found may be null.
		/// </summary>
		private void SlotEndDragHandler(UIInventorySlot slot, PointerEventData eventData)
		{
			// Consumes the flag set by InterruptDrag, so the release of a cancelled drag is
			// ignored once.
			if (this._itemDragInterrupted)
			{
				this._itemDragInterrupted = false;
				return;
			}
			if (slot.Empty)
			{
				return;
			}
			GameTagDef anuMutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
			if (slot.Item.ItemDef.Tags.Contains(anuMutationTag))
			{
				return;
			}
			UIInventoryDropArea dropArea = UIUtil.GetComponentUnderCursor<UIInventoryDropArea>(eventData);
			if (dropArea != null)
			{
				this.AreaEndDragHandler(slot, dropArea);
				return;
			}
			this.SlotEndDragHandler(slot, UIUtil.GetComponentUnderCursor<UIInventorySlot>(eventData));
		}

		/// <summary>
		/// Ends the drag and hides the drop areas. Dropping on the source slot restores it and
		/// clears the selection. An empty or refused target plays the drop sound (true for empty
		/// space, false for a refused slot) and clears the selection through TryMoveItem. Otherwise
		/// the item moves and both slots refresh.
		/// </summary>
		private void SlotEndDragHandler(UIInventorySlot sourceSlot, UIInventorySlot destinationSlot)
		{
			if (sourceSlot == null)
			{
				return;
			}
			this.ItemDragIcon.EndDrag();
			this.ManufactureItemArea.gameObject.SetActive(false);
			this.ScrapItemArea.gameObject.SetActive(false);
			if (sourceSlot == destinationSlot && destinationSlot != null)
			{
				sourceSlot.UpdateItem();
				this.DeselectSlot();
				return;
			}
			if (destinationSlot == null || !UIInventoryUtils.CanSwap(sourceSlot, destinationSlot))
			{
				if (destinationSlot == null)
				{
					this.InventorySound.OnItemDropped(true);
				}
				else
				{
					this.InventorySound.OnItemDropped(false);
				}
				this.TryMoveItem(this.SelectedSlot, null);
				sourceSlot.UpdateItem();
				return;
			}
			this.InventorySound.OnItemDropped(true);
			if (sourceSlot != destinationSlot)
			{
				this.TryMoveItem(sourceSlot, destinationSlot);
				destinationSlot.UpdateItem();
			}
			sourceSlot.UpdateItem();
		}

		/// <summary>
		/// The flag is set before EndDrag so the pointer end-drag that follows is skipped.
		/// UpdateItem runs before DeselectSlot because DeselectSlot clears SelectedSlot, which must
		/// be non-null here.
		/// </summary>
		private void InterruptDrag()
		{
			this._itemDragInterrupted = true;
			this.ItemDragIcon.EndDrag();
			this.SelectedSlot.UpdateItem();
			this.DeselectSlot();
			this.InventorySound.OnItemDropped(true);
			Action onDragDropInterrupted = this.OnDragDropInterrupted;
			if (onDragDropInterrupted != null)
			{
				onDragDropInterrupted();
			}
			this.ManufactureItemArea.gameObject.SetActive(false);
			this.ScrapItemArea.gameObject.SetActive(false);
		}

		/// <summary>
		/// Hooks the click, double-click and drag handlers on slots a list adds, and unhooks them
		/// from slots it removes. New slots get the current proficiencies, which are null before
		/// the first RefreshProficiencies.
		/// </summary>
		private void SlotCountChangedHandler(IEnumerable<UIInventorySlot> delta, bool added)
		{
			if (added)
			{
				using (IEnumerator<UIInventorySlot> enumerator = delta.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						UIInventorySlot addedSlot = enumerator.Current;
						addedSlot.OnSelectedHandlers.AddUnique(new UIInventorySlot.SlotEventHandler(this.SlotSelectedHandler), 0);
						addedSlot.OnDoubleclickHandlers.AddUnique(new UIInventorySlot.SlotEventHandler(this.SlotDoubleclickHandler), 0);
						addedSlot.OnBeginDragHandlers.AddUnique(new UIInventorySlot.EventDataHandler(this.SlotBeginDragHandler), 0);
						addedSlot.OnEndDragHandlers.AddUnique(new UIInventorySlot.EventDataHandler(this.SlotEndDragHandler), 0);
						addedSlot.RefreshProficiencies(this._characterProficiencies, this.AllClassesTag);
					}
					return;
				}
			}
			foreach (UIInventorySlot removedSlot in delta)
			{
				removedSlot.OnSelectedHandlers.Remove(new UIInventorySlot.SlotEventHandler(this.SlotSelectedHandler));
				removedSlot.OnDoubleclickHandlers.Remove(new UIInventorySlot.SlotEventHandler(this.SlotDoubleclickHandler));
				removedSlot.OnBeginDragHandlers.Remove(new UIInventorySlot.EventDataHandler(this.SlotBeginDragHandler));
				removedSlot.OnEndDragHandlers.Remove(new UIInventorySlot.EventDataHandler(this.SlotEndDragHandler));
			}
		}

		/// <summary>
		/// Manufacture drops raise OnManufactureChosen only when the area accepts the item; scrap
		/// drops open the scrap dialog for the selected slot.
		/// </summary>
		private void AreaEndDragHandler(UIInventorySlot sourceSlot, UIInventoryDropArea destinationArea)
		{
			this.UpdateCompatibility(null);
			if (destinationArea == this.ManufactureItemArea)
			{
				if (destinationArea.CanAcceptItem)
				{
					Action<ICommonItem> onManufactureChosen = this.OnManufactureChosen;
					if (onManufactureChosen == null)
					{
						return;
					}
					onManufactureChosen(sourceSlot.Item);
					return;
				}
			}
			else if (destinationArea == this.ScrapItemArea)
			{
				this.ScrapItemDialogHandler();
			}
		}

		/// <summary>
		/// Clicking an area acts on the current selection, like a drop.
		/// </summary>
		private void AreaSelected(UIInventoryDropArea area)
		{
			this.AreaEndDragHandler(this.SelectedSlot, area);
		}

		private void HideScrapDialog()
		{
			this.ScrapDialog.Hide();
			this.DeselectSlot();
			this.ManufactureItemArea.gameObject.SetActive(false);
			this.ScrapItemArea.gameObject.SetActive(false);
		}

		/// <summary>
		/// Ends the drag icon but keeps the selection, since the dialog is shown for SelectedSlot.
		/// </summary>
		private void ScrapItemDialogHandler()
		{
			this.UpdateCompatibility(null);
			this.ItemDragIcon.EndDrag();
			this.ScrapDialog.Show(this.SelectedSlot, this._wallet);
		}

		/// <summary>
		/// Calls the callback stored by SetManufacturableItems.
		/// </summary>
		public ICommonItem RequestItemManufacture(ItemDef item)
		{
			return this.ManufactureRequestHandler(item);
		}

		/// <summary>
		/// Builds the class list as available specializations followed by squad specializations not
		/// already listed. Example: available [A, B] and squad [B, C] give [A, B, C]. It then
		/// starts the filter on the first character's class tags and applies it.
		/// </summary>
		public void SetupClassFilters(IReadOnlyList<SpecializationDef> availableCharacterSpecializations, IReadOnlyList<SpecializationDef> squadCharacterSpecializations, ICommonActor firstCharacter)
		{
			this._availableCharacterSpecializations = new List<SpecializationDef>();
			this._squadCharacterSpecializations = new List<SpecializationDef>();
			this._inventoryCharacterSpecializations = new List<SpecializationDef>();
			this._filterCharacterSpecializations = new List<SpecializationDef>();
			this._availableCharacterSpecializations = new List<SpecializationDef>(availableCharacterSpecializations);
			this._squadCharacterSpecializations = new List<SpecializationDef>(squadCharacterSpecializations);
			this._filterCharacterSpecializations = new List<SpecializationDef>();
			this._filterCharacterSpecializations.AddRange(this._availableCharacterSpecializations);
			foreach (SpecializationDef squadSpecialization in this._squadCharacterSpecializations)
			{
				if (!this._filterCharacterSpecializations.Contains(squadSpecialization))
				{
					this._filterCharacterSpecializations.Add(squadSpecialization);
				}
			}
			// The inventory list was just replaced with an empty list above, so this loop adds
			// nothing.
			foreach (SpecializationDef inventorySpecialization in this._inventoryCharacterSpecializations)
			{
				if (!this._filterCharacterSpecializations.Contains(inventorySpecialization))
				{
					this._filterCharacterSpecializations.Add(inventorySpecialization);
				}
			}
			this._classFilter = firstCharacter.GameTags.OfType<ClassTagDef>().ToList<ClassTagDef>();
			this.SetClassFilterButtons();
			this.DoFilter();
		}

		/// <summary>
		/// Makes the container hold one button per class plus one more, gives each class button its
		/// icon and class, and sets toggle states. The "all" button is on only when the filter has
		/// as many entries as there are classes, and then every class button is forced on.
		/// </summary>
		private void SetClassFilterButtons()
		{
			List<ClassTagDef> classTags = this._filterCharacterSpecializations.Select((SpecializationDef s) => s.ClassTag).ToList<ClassTagDef>();
			// EnsureActiveComponentsInContainer supplies the buttons; AllClassFilter is recognised
			// among them by reference.
			this._classFilterButtons = this.ClassFilterContainer.EnsureActiveComponentsInContainer(this.ClassFilterPrefab, classTags.Count + 1).ToList<ToggleButton>();
			// Counts are compared, not contents. Example: 3 classes and a filter of 3 entries
			// turns "all" on.
			bool allClassesOn = this._filterCharacterSpecializations.Count == this._classFilter.Count;
			int classButtonIndex = 0;
			for (int i = 0; i < this._classFilterButtons.Count; i++)
			{
				ToggleButton button = this._classFilterButtons[i];
				if (button == this.AllClassFilter)
				{
					// Click actions are registered once per button and kept in the map so Uninit
					// can remove them. Each closure captures its own button, declared inside the
					// loop.
					if (!this._buttonToActionDictionary.ContainsKey(button))
					{
						this._buttonToActionDictionary[button] = delegate
						{
							this.OnClassButtonPressed(button);
						};
						button.BaseButton.onClick.AddListener(this._buttonToActionDictionary[button]);
					}
					if (button.IsOn != allClassesOn)
					{
						button.Toggle();
					}
				}
				else
				{
					// classButtonIndex counts only the class buttons, so it stays aligned with the
					// specialization list even though the "all classes" button is skipped.
					SpecializationDef specializationDef = this._filterCharacterSpecializations.ElementAt(classButtonIndex);
					button.ButtonSprite.sprite = specializationDef.ViewElementDef.SmallIcon;
					ClassTagDef classTagDef = specializationDef.ClassTag;
					this._buttonToClassDictionary[button] = classTagDef;
					if (!this._buttonToActionDictionary.ContainsKey(button))
					{
						// Existing click listeners are cleared before the first registration, so
						// only this handler stays on the button.
						button.ClearOnClickListeners();
						this._buttonToActionDictionary[button] = delegate
						{
							this.OnClassButtonPressed(button);
						};
						button.BaseButton.onClick.AddListener(this._buttonToActionDictionary[button]);
					}
					bool classSelected = this._classFilter.Contains(classTagDef);
					if (allClassesOn)
					{
						if (!button.IsOn)
						{
							button.Toggle();
						}
					}
					else if ((button.IsOn && !classSelected) || (!button.IsOn && classSelected))
					{
						button.Toggle();
					}
					classButtonIndex++;
				}
			}
		}

		/// <summary>
		/// Each type button installs one predicate and refilters storage; "all" uses null, which
		/// TypeFilter treats as passing everything.
		/// </summary>
		private void SetupTypeFilters()
		{
			this.AllTypeFilterButton.BaseButton.onClick.AddListener(delegate()
			{
				this._typeFilter = null;
				this.DoFilter();
			});
			this.EquipmentTypeFilterButton.BaseButton.onClick.AddListener(delegate()
			{
				// Equipment means items without the armour tag that are not body-mounted.
				this._typeFilter = ((TacticalItemDef e) => !this.ItemContains(e, this.ArmorTag) && !e.IsMountedToBody);
				this.DoFilter();
			});
			this.ArmorTypeFilterButton.BaseButton.onClick.AddListener(delegate()
			{
				this._typeFilter = ((TacticalItemDef e) => this.IsArmor(e));
				this.DoFilter();
			});
			this.AttachmentsTypeFilterButton.BaseButton.onClick.AddListener(delegate()
			{
				this._typeFilter = ((TacticalItemDef e) => this.IsMount(e));
				this.DoFilter();
			});
		}

		/// <summary>
		/// Items without tags log an error and count as not having the tag, so filters skip them
		/// instead of throwing.
		/// </summary>
		private bool ItemContains(ItemDef def, GameTagDef tag)
		{
			if (def.Tags == null)
			{
				Debug.LogError(string.Format("item {0} has no tags!", def));
				return false;
			}
			return def.Tags.Contains(tag);
		}

		/// <summary>
		/// Armour means armour-tagged tactical items that are not body-mounted; mounted ones fall
		/// under attachments.
		/// </summary>
		private bool IsArmor(ItemDef def)
		{
			if (!this.ItemContains(def, this.ArmorTag))
			{
				return false;
			}
			TacticalItemDef tacticalItemDef = def as TacticalItemDef;
			return !(tacticalItemDef == null) && !tacticalItemDef.IsMountedToBody;
		}

		/// <summary>
		/// True only for tactical items marked as body-mounted; other item defs count as not
		/// mounted.
		/// </summary>
		private bool IsMount(ItemDef def)
		{
			TacticalItemDef tacticalItemDef = def as TacticalItemDef;
			return !(tacticalItemDef == null) && tacticalItemDef.IsMountedToBody;
		}

		/// <summary>
		/// Only the storage list is filtered; an item shows when it passes both the type and the
		/// class filter.
		/// </summary>
		private void DoFilter()
		{
			Predicate<TacticalItemDef> filter = (TacticalItemDef e) => this.TypeFilter(e) && this.ClassFilter(e);
			this.StorageList.SetFilter(filter);
		}

		/// <summary>
		/// The "all" button switches between every class and the selected character's own classes.
		/// A class button adds or removes its class. Buttons and storage are refreshed afterwards.
		/// </summary>
		private void OnClassButtonPressed(ToggleButton buttonPressed)
		{
			if (buttonPressed == this.AllClassFilter)
			{
				if (this._filterCharacterSpecializations.Count == this._classFilter.Count)
				{
					this._classFilter = this._selectedCharacter.GameTags.OfType<ClassTagDef>().ToList<ClassTagDef>();
				}
				else
				{
					this._classFilter = this._filterCharacterSpecializations.Select((SpecializationDef j) => j.ClassTag).ToList<ClassTagDef>();
				}
			}
			else
			{
				ClassTagDef classTagDef = this._buttonToClassDictionary[buttonPressed];
				if (this._classFilter.Contains(classTagDef))
				{
					this._classFilter.Remove(classTagDef);
				}
				else
				{
					this._classFilter.Add(classTagDef);
				}
			}
			this.SetClassFilterButtons();
			this.DoFilter();
		}

		/// <summary>
		/// An item passes when it carries a selected class tag or the all-classes tag, or when
		/// every class is selected. Example: with only class X selected, an item tagged only with
		/// class Y is hidden.
		/// </summary>
		private bool ClassFilter(TacticalItemDef def)
		{
			bool hasSelectedClass = def.Tags.Intersect(this._classFilter).Any<GameTagDef>() || def.Tags.Contains(this.AllClassesTag);
			bool allClassesSelected = this._filterCharacterSpecializations.Count == this._classFilter.Count;
			return hasSelectedClass || allClassesSelected;
		}

		private bool TypeFilter(TacticalItemDef def)
		{
			return this._typeFilter == null || this._typeFilter(def);
		}

		/// <summary>
		/// When false, UpdateCompatibility does nothing, so slots are never highlighted.
		/// </summary>
		public bool AutoUpdateCompatibility { get; set; } = true;

		/// <summary>
		/// Read in SlotBeginDragHandler to decide whether to show the drop areas.
		/// </summary>
		public bool ManufactureEnabled { get; set; } = true;

		[HeaderAttribute("Equip Module")]
		[HeaderAttribute("Item lists")]
		[LinkableUIAsset]
		public UIInventoryList InventoryList;

		[LinkableUIAsset]
		public UIInventoryList ReadyList;

		[LinkableUIAsset]
		public UIInventoryList ArmorList;

		[LinkableUIAsset]
		public UIInventoryList SecondaryInventoryList;

		[LinkableUIAsset]
		public UIInventoryList SecondaryReadyList;

		[LinkableUIAsset]
		public UIInventoryList StorageList;

		[HeaderAttribute("Weight indicators")]
		[LinkableUIAsset]
		public Slider WeightSlider;

		[LinkableUIAsset]
		public Text WeightLimitTextComp;

		[LinkableUIAsset]
		public Slider CompactWeightSlider;

		[LinkableUIAsset]
		public Text CompactWeightLimit;

		[LinkableUIAsset]
		public Slider SecondaryWeightSlider;

		[LinkableUIAsset]
		public Text SecondaryWeightLimit;

		[LinkableUIAsset]
		public Slider StoresWeightSlider;

		[HeaderAttribute("UI Filters")]
		[LinkableUIAsset]
		public PhoenixGeneralButton AllTypeFilterButton;

		[LinkableUIAsset]
		public PhoenixGeneralButton EquipmentTypeFilterButton;

		[LinkableUIAsset]
		public PhoenixGeneralButton ArmorTypeFilterButton;

		[LinkableUIAsset]
		public PhoenixGeneralButton AttachmentsTypeFilterButton;

		[LinkableUIAsset]
		public RectTransform ClassFilterContainer;

		[LinkableUIAsset]
		public ToggleButton AllClassFilter;

		[LinkableUIAsset]
		public ToggleButton ClassFilterPrefab;

		/// <summary>
		/// Buttons currently in the class filter container, refreshed on each SetClassFilterButtons
		/// call.
		/// </summary>
		private List<ToggleButton> _classFilterButtons = new List<ToggleButton>();

		/// <summary>
		/// Class tags whose items storage shows; having as many entries as there are classes means
		/// "all classes".
		/// </summary>
		private List<ClassTagDef> _classFilter = new List<ClassTagDef>();

		/// <summary>
		/// Maps each class button to the class it toggles in OnClassButtonPressed.
		/// </summary>
		private Dictionary<ToggleButton, ClassTagDef> _buttonToClassDictionary = new Dictionary<ToggleButton, ClassTagDef>();

		/// <summary>
		/// Click actions added to filter buttons, kept so Uninit can remove them and so each button
		/// is registered only once.
		/// </summary>
		private Dictionary<ToggleButton, UnityAction> _buttonToActionDictionary = new Dictionary<ToggleButton, UnityAction>();

		[HeaderAttribute("Scrap and Manufacture")]
		[LinkableUIAsset]
		public GeoInventoryManufacture ManufactureDialog;

		[LinkableUIAsset]
		public GeoInventoryScrap ScrapDialog;

		[LinkableUIAsset]
		public UIInventoryDropArea ManufactureItemArea;

		[LinkableUIAsset]
		public UIInventoryDropArea ScrapItemArea;

		[LinkableUIAsset]
		public Button CloseScrapButton;

		[HeaderAttribute("Messages and Warnings")]
		[LinkableUIAsset]
		public Text StorageLimitTextComp;

		[LinkableUIAsset]
		public Text StorageLabelTextComp;

		[LinkableUIAsset]
		public Text WarningMessage;

		[LinkableUIAsset]
		public Text ActionCostMessage;

		[HeaderAttribute("other")]
		[LinkableUIAsset]
		public GameObject SecondarySoldierPanel;

		[LinkableUIAsset]
		public UIInventoryItemDragIcon ItemDragIcon;

		[LinkableUIAsset]
		public Toggle ItemClassFilterToggle;

		[LinkableUIAsset]
		public ClassTagDef AllClassesTag;

		[LinkableUIAsset]
		public GameObject SoldiersContainer;

		[LinkableUIAsset]
		public SoldierSlotController SoldierSlotPrefab;

		[LinkableUIAsset]
		public UIInventoryTooltip InventoryTooltip;

		[LinkableUIAsset]
		public RectTransform UICenter;

		[LinkableUIAsset]
		public Button CloseButton;

		[LinkableUIAsset]
		public SoldierSlotController PrimarySoldierSlot;

		[LinkableUIAsset]
		public SoldierSlotController SecondarySoldierSlot;

		public List<GameObject> ItemsShownWhenCompact;

		public List<GameObject> ItemsShownWhenNotCompact;

		[HeaderAttribute("Translation keys")]
		public LocalizedTextBind WeightString;

		public LocalizedTextBind StorageString;

		public LocalizedTextBind GroundString;

		public LocalizedTextBind StoresString;

		public LocalizedTextBind NoActioncostString;

		public LocalizedTextBind StandardActioncostString;

		/// <summary>
		/// Assigned as the storage list filter with its limit set in SetStorage.
		/// </summary>
		[HeaderAttribute("StorageRstriction")]
		public StorageListFilterDef StorageRestriction;

		public GameTagDef ArmorTag;

		/// <summary>
		/// Passed to every list's UpdateCompatibility.
		/// </summary>
		public bool ShowAllCompatibleSlotsOnDragging;

		/// <summary>
		/// Backing field for SelectedSlot; assign through the property so select and deselect
		/// visuals stay in step.
		/// </summary>
		private UIInventorySlot _selectedSlot;

		private UIInventoryList[] _allLists;

		/// <summary>
		/// Set by SetManufacturableItems and called by RequestItemManufacture.
		/// </summary>
		private UIModuleSoldierEquip.ItemManufactureRequest ManufactureRequestHandler;

		private Animator _animator;

		private bool _canManufacture;

		private List<IManufacturable> _manufacturableItems;

		/// <summary>
		/// Slots whose side buttons are on, so SetManufacturableItems can turn them off; null when
		/// they are off.
		/// </summary>
		private List<UIInventorySlot> _sideButtonSlots;

		/// <summary>
		/// Passed to side buttons and to the scrap and manufacture dialogs.
		/// </summary>
		private Wallet _wallet;

		/// <summary>
		/// Slider chosen by SetCompactMode for the primary soldier's weight.
		/// </summary>
		private Slider _primarySoldierSlider;

		private int _primaryCharacterArmorWeight;

		private int _secondaryCharacterArmorWeight;

		/// <summary>
		/// Set by InterruptDrag and cleared by the next pointer end-drag, which it causes to be
		/// ignored.
		/// </summary>
		private bool _itemDragInterrupted;

		private GameTagsList _characterProficiencies;

		private List<SpecializationDef> _availableCharacterSpecializations;

		private List<SpecializationDef> _squadCharacterSpecializations;

		private List<SpecializationDef> _inventoryCharacterSpecializations;

		/// <summary>
		/// All selectable classes, in button order; its count is the "all classes" threshold.
		/// </summary>
		private List<SpecializationDef> _filterCharacterSpecializations;

		/// <summary>
		/// Current type predicate, where null means every type passes.
		/// </summary>
		private Predicate<TacticalItemDef> _typeFilter;

		/// <summary>
		/// Actor whose classes the "all" button falls back to, and whose classes OnCharacterChanged
		/// loads into the filter.
		/// </summary>
		private ICommonActor _selectedCharacter;

		/// <summary>
		/// Callback type that turns a def into a manufactured item for the equip screen.
		/// </summary>
		public delegate ICommonItem ItemManufactureRequest(ItemDef def);
	}
}
