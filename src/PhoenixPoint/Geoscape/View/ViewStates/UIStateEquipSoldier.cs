/*
 * Runs the squad-bay loadout editor for a set of Phoenix soldiers, moving items between the UI
 * lists and the faction's global storage or the current site's storage. PushState and PopState
 * handle lighting, the camera hint, the squad bay scene and the class filters. EnterState and
 * ExitState subscribe and unsubscribe the module events, fill the lists and write the storage list
 * back. Swap, scrap and character-change handlers copy the armour, ready and inventory lists onto
 * the GeoCharacter through UpdateSoldierEquipment, then refresh the weight and storage counters.
 * _refreshStorage decides whether storage is reloaded from the backing store, and _selectedItem
 * carries a manufacturing choice into the manufacturing filter predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Audio;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base;
using Base.Core;
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using Base.Cameras;
using Base.Input;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateEquipSoldier : GeoscapeViewState
    {
        /// <summary>
        /// Site whose ItemStorage backs the storage list when the faction does not use global
        /// storage; EnterState sets it from the selected vehicle's current site or from a selected
        /// site, and leaves it null otherwise.
        /// </summary>
        private GeoSite _currentSite;

        /// <summary>
        /// Soldier to show first; ExitState overwrites it with the soldier on screen, so entering
        /// this state again resumes on that soldier.
        /// </summary>
        private GeoCharacter _initCharacter;

        private GeoPhoenixFaction _faction;

        private List<GeoCharacter> _characters;

        /// <summary>
        /// Set on every EnterState so the first RefreshStorage loads from the backing storage;
        /// later refreshes reuse the list's own items, so moves not yet written back survive a
        /// change of soldier.
        /// </summary>
        private bool _refreshStorage;

        /// <summary>
        /// Item whose manufacture was requested; ManufacturinPredicate reads it while the
        /// manufacturing state is open.
        /// </summary>
        private ICommonItem _selectedItem;

        protected override bool ProcessBackToPreviousState => false;

        private UIModuleSoldierEquip _soldierEquipModule => this._commonModules.SoldierEquipModule;

        private UIModuleActorCycle _actorCycleModule => this._commonModules.ActorCycleModule;

        private UIModuleGeoSectionBar _sectionBarModule => this._geoscapeModules.GeoSectionBarModule;

        private UIModuleGeoRosterTabs _rosterTabsModule => this._geoscapeModules.GeoRosterTabsModule;

        private UIModuleInfoBar _resourcesModule => this._geoscapeModules.ResourcesModule;

        /// <summary>
        /// Evaluates to null when the equip module is missing, instead of throwing.
        /// </summary>
        private InventorySound InventorySound => this._soldierEquipModule?.GetComponent<InventorySound>();

        public UIStateEquipSoldier(IEnumerable<GeoCharacter> characters, GeoCharacter toCharacter = null)
        {
            this._initCharacter = toCharacter;
            // ToList takes a snapshot, so later changes to the caller's sequence do not reach this
            // state.
            this._characters = characters.ToList<GeoCharacter>();
        }

        protected override void PushState()
        {
            // Lighting, camera hint and scene are set here and reverted in PopState, not in
            // EnterState/ExitState, so they stay as they are across ExitState and EnterState
            // pairs.
            this.Context.LightingManager.SetLighting(this.Context.Level.View.EditSolderLightingSettings, null, false);
            this.Context.CameraDirector.Hint(CameraDirectorHint.GeoscapeSoldierEdit, new CameraDirectorParams
            {
                Origin = this.Context.Level.SceneReferences.SquadBay
            });
            this.Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.SquadBay);
            // InitFilters looks up the faction itself and falls back to _initCharacter, so it does
            // not depend on EnterState having run.
            this.InitFilters();
        }

        protected override void EnterState()
        {
            this.Context.View.MainUILayer.SetActiveState("EquipSoldier");
            this.Context.View.SetInputState("EquipSoldier");
            Debug.Log("Geoscape UI State: EquipSoldier");
            this._refreshStorage = true;
            this._faction = (this.Context.Level.ViewerFaction as GeoPhoenixFaction);
            // The actor cycle must be initialised before CurrentCharacter is read further down.
            this._actorCycleModule.Init(this._characters, this._initCharacter, this.Context);
            this._actorCycleModule.SetTabbingMode(this._actorCycleModule.EquipButton);
            this._soldierEquipModule.StorageList.AllowStacking = true;
            this._soldierEquipModule.Init(this._faction.Wallet, this.Context.Input);
            // Every handler added in this method is removed in ExitState with an equal delegate; a
            // subscription without its removal would make the handler run more than once after the
            // next entry.
            this._soldierEquipModule.OnItemsSwapped += new Action(this.ItemsSwappedHandler);
            this._soldierEquipModule.OnManufactureChosen += new Action<ICommonItem>(this.ManufacturingSelected);
            Global.ForEach<UIInventoryList>(this._soldierEquipModule.AllLists, delegate (UIInventoryList list)
            {
                list.OnSlotItemChanged += new UIInventoryList.SlotItemChangedHandler(this.SoldierSlotItemChangedHandler);
            });
            this._soldierEquipModule.ScrapDialog.ItemScrapLine.OnItemScraped += new GeoInventoryScrap.ItemScrapHandler(this.ItemScrappedHandler);
            this._soldierEquipModule.SetCompactMode(false);
            this._soldierEquipModule.SetInitialCharacter(this._actorCycleModule.CurrentCharacter);
            this._resourcesModule.Init(this.Context);
            // A selected vehicle supplies its current site, a selected site is used directly, and
            // any other selection leaves the site null.
            GeoVehicle selectedVehicle = this.Context.View.SelectedActor as GeoVehicle;
            GeoSite currentSite = null;
            if (selectedVehicle != null)
            {
                currentSite = selectedVehicle.CurrentSite;
            }
            else if (this.Context.View.SelectedActor is GeoSite site)
            {
                currentSite = site;
            }
            this._currentSite = currentSite;
            this._rosterTabsModule.CheckAvailableTabs(this.Context);
            this._rosterTabsModule.SetTab(null);
            this._rosterTabsModule.SoldiersTabClicked += new Action(this.OnGeoRosterSoldiersTabClicked);
            this._rosterTabsModule.VehiclesTabClicked += new Action(this.OnGeoRosterVehiclesTabClicked);
            this._rosterTabsModule.AliensTabClicked += new Action(this.OnGeoRosterAliensTabClicked);
            // The back-to-deployment button and the close button both return to the previous
            // state.
            this._rosterTabsModule.BackToDeploymentClicked += new Action(SwitchToPreviousState);
            this._soldierEquipModule.SecondarySoldierPanel.SetActive(false);
            this._soldierEquipModule.StorageLabelTextComp.GetComponent<I2.Loc.Localize>().Term = this._soldierEquipModule.StoresString.LocalizationKey;
            // DisplaySoldier fills the soldier lists first, then RefreshStorage loads storage,
            // using the fresh load because _refreshStorage was just set.
            this.DisplaySoldier(this._actorCycleModule.CurrentCharacter, true);
            this.RefreshStorage();
            this._soldierEquipModule.SetManufacturableItems(this._faction.Manufacture.ManufacturableItems, new UIModuleSoldierEquip.ItemManufactureRequest(this.ItemManufactureHandler));
            this._sectionBarModule.Init(this.Context, UIGeoSection.Roster);
            this.ShowTabModules();
            // Subscribed only after the initial display, so the first soldier is drawn by the code
            // above and not by CharacterChangedHandler.
            this._actorCycleModule.OnCharacterChanged += new UIModuleActorCycle.CharacterChanged(this.CharacterChangedHandler);
            _soldierEquipModule.CloseButton.onClick.AddListener(SwitchToPreviousState);
            _actorCycleModule.RenameEnabled = true;
        }

        protected override void ExitState()
        {
            this._soldierEquipModule.OnItemsSwapped -= new Action(this.ItemsSwappedHandler);
            Global.ForEach<UIInventoryList>(this._soldierEquipModule.AllLists, delegate (UIInventoryList list)
            {
                list.OnSlotItemChanged -= new UIInventoryList.SlotItemChangedHandler(this.SoldierSlotItemChangedHandler);
            });
            this._soldierEquipModule.ScrapDialog.ItemScrapLine.OnItemScraped -= new GeoInventoryScrap.ItemScrapHandler(this.ItemScrappedHandler);
            this._actorCycleModule.OnCharacterChanged -= new UIModuleActorCycle.CharacterChanged(this.CharacterChangedHandler);
            this._sectionBarModule.Deinit();
            this._rosterTabsModule.SoldiersTabClicked -= new Action(this.OnGeoRosterSoldiersTabClicked);
            this._rosterTabsModule.VehiclesTabClicked -= new Action(this.OnGeoRosterVehiclesTabClicked);
            this._rosterTabsModule.AliensTabClicked -= new Action(this.OnGeoRosterAliensTabClicked);
            this._rosterTabsModule.BackToDeploymentClicked -= new Action(SwitchToPreviousState);
            this._soldierEquipModule.OnManufactureChosen -= new Action<ICommonItem>(this.ManufacturingSelected);
            // Clears the storage list filter so it does not carry over to the next use of the
            // module.
            this._soldierEquipModule.StorageList.InventoryListFilter = null;
            this._resourcesModule.Done();
            _soldierEquipModule.CloseButton.onClick.RemoveListener(SwitchToPreviousState);
            // Writes the storage list back to the backing storage, then remembers the soldier on
            // screen for the next entry.
            this.UpdateStorage();
            this._initCharacter = this._actorCycleModule.CurrentCharacter;
        }

        protected override void PopState()
        {
            this.Context.CameraDirector.RemoveHint(CameraDirectorHint.GeoscapeSoldierEdit);
            this.Context.LightingManager.SetLighting(this.Context.Level.View.DefaultLightingSettings, null, false);
            // The camera is switched off while the module is uninitialised and the last soldier's
            // equipment is written, and switched on again afterwards.
            Behaviour behaviour = GameUtl.GameComponent<CameraManager>().Camera;
            behaviour.enabled = false;
            this._soldierEquipModule.Uninit();
            // CharacterChangedHandler only saves the outgoing soldier, so the soldier still on
            // screen is saved here.
            this.UpdateSoldierEquipment(this._actorCycleModule.CurrentCharacter);
            behaviour.enabled = true;
            // Clears the manufacturable items and the request callback that EnterState registered.
            this._soldierEquipModule.SetManufacturableItems(null, null);
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            // Cancel goes to the equip module first; the state is left only when the module does
            // not handle it, and a Cancel press is always reported as consumed.
            if (ev.Type == InputEventType.Pressed && ev.Name == "Cancel")
            {
                if (!this._soldierEquipModule.OnCancelInputHandler())
                {
                    this.SwitchToPreviousState();
                }
                return true;
            }
            // Every other event goes to the actor cycle, for example to switch soldiers.
            return this._actorCycleModule.OnInputEvent(ev);
        }

        /// <summary>
        /// Builds the class filter from the union of specializations held by the cycled characters,
        /// with duplicates removed by Contains and characters without Progression skipped,
        /// alongside the faction's available specializations.
        /// </summary>
        private void InitFilters()
        {
            if (this._faction == null)
            {
                this._faction = (this.Context.Level.ViewerFaction as GeoPhoenixFaction);
            }
            IReadOnlyList<SpecializationDef> available = this._faction.AvailableCharacterSpecializations;
            List<SpecializationDef> filter = new List<SpecializationDef>();
            foreach (GeoCharacter geoCharacter in this._actorCycleModule.Characters)
            {
                if (geoCharacter.Progression != null)
                {
                    foreach (SpecializationDef specialization in geoCharacter.Progression.GetSpecializations().ToList<SpecializationDef>())
                    {
                        if (!filter.Contains(specialization))
                        {
                            filter.Add(specialization);
                        }
                    }
                }
            }
            GeoCharacter soldier;
            // Before the actor cycle has a current character, the constructor's target character
            // is used instead.
            soldier = this._actorCycleModule.CurrentCharacter;
            if (soldier == null)
            {
                soldier = this._initCharacter;
            }
            this._soldierEquipModule.SetupClassFilters(available, filter, soldier);
        }

        /// <summary>
        /// Saves the outgoing soldier's lists before they are replaced, plays the change sound only
        /// on a non-initial switch, applies the new class's inventory filters, then redisplays the
        /// soldier and refreshes storage.
        /// </summary>
        private void CharacterChangedHandler(GeoTacUnit lastCharacter, bool initial)
        {
            if (lastCharacter != null)
            {
                this.UpdateSoldierEquipment(lastCharacter as GeoCharacter);
                if (!initial)
                {
                    this.InventorySound.OnSoldierChanged();
                }
            }
            // CurrentCharacter must be non-null here. The new soldier's class template decides
            // which items each list accepts.
            using (IEnumerator<ObjectDef> enumerator = this._actorCycleModule.CurrentCharacter.ClassDef.TemplateComponentSetDef.Components.AsEnumerable().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current is InventoryComponentDef inventoryComponentDef)
                    {
                        // An equipment component's filter goes to the ready list and any other
                        // inventory component's filter goes to the inventory list; if a template
                        // has several, the last one of each kind wins.
                        if (inventoryComponentDef is EquipmentComponentDef)
                        {
                            this._soldierEquipModule.ReadyList.InventoryListFilter = inventoryComponentDef.Filter;
                        }
                        else
                        {
                            this._soldierEquipModule.InventoryList.InventoryListFilter = inventoryComponentDef.Filter;
                        }
                    }
                }
            }
            this._soldierEquipModule.OnCharacterChanged(this._actorCycleModule.CurrentCharacter);
            this.DisplaySoldier(this._actorCycleModule.CurrentCharacter, true);
            // _refreshStorage is false by now, so storage is rebuilt from the list's current items
            // and not reloaded.
            this.RefreshStorage();
        }

        /// <summary>
        /// After a drag between lists: updates carried weight and the storage count, saves the
        /// lists to the soldier, and redisplays without reloading the lists, so the UI keeps the
        /// arrangement the player just made.
        /// </summary>
        private void ItemsSwappedHandler()
        {
            GeoCharacter currentCharacter = this._actorCycleModule?.CurrentCharacter;
            if (currentCharacter != null)
            {
                this._soldierEquipModule.RefreshPrimarySoldierWeight(currentCharacter.CarryWeight.IntMax);
            }
            this._soldierEquipModule.SetStorage(this._soldierEquipModule.GetStorage(), this._faction.GetTotalStorage());
            this.UpdateSoldierEquipment(currentCharacter);
            this.DisplaySoldier(currentCharacter, false);
        }

        /// <summary>
        /// Only updates weight and the storage count; the soldier's items are written on a swap, a
        /// soldier change, a scrap of a soldier item, or in PopState.
        /// </summary>
        private void SoldierSlotItemChangedHandler(UIInventorySlot slot)
        {
            GeoCharacter currentCharacter = this._actorCycleModule?.CurrentCharacter;
            if (currentCharacter != null)
            {
                this._soldierEquipModule.RefreshPrimarySoldierWeight(currentCharacter.CarryWeight.IntMax);
            }
            this._soldierEquipModule.SetStorage(this._soldierEquipModule.GetStorage(), this._faction.GetTotalStorage());
        }

        /// <summary>
        /// Uses UnfilteredItems so items hidden by a list filter are still kept; OfType drops any
        /// entry that is not a GeoItem. A Phoenix soldier's preferred loadout is updated
        /// afterwards.
        /// </summary>
        private void UpdateSoldierEquipment(GeoCharacter soldier)
        {
            soldier.SetItems(this._soldierEquipModule.ArmorList.UnfilteredItems.OfType<GeoItem>(),
                             this._soldierEquipModule.ReadyList.UnfilteredItems.OfType<GeoItem>(),
                             this._soldierEquipModule.InventoryList.UnfilteredItems.OfType<GeoItem>(), false);
            GeoPhoenixFaction geoPhoenixFaction = soldier.Faction as GeoPhoenixFaction;
            if (geoPhoenixFaction != null)
            {
                geoPhoenixFaction.UpdatePreferredLoadout(soldier);
            }
        }

        /// <summary>
        /// The faction's global storage when it uses one, otherwise the current site's storage.
        /// </summary>
        private ItemStorage StorageItems()
        {
            if (this._faction.UseGlobalStorage)
            {
                return this._faction.ItemStorage;
            }
            return this._currentSite.ItemStorage;
        }

        /// <summary>
        /// Gathers the storage list into a temporary ItemStorage and syncs the backing storage to
        /// it in both directions.
        /// </summary>
        private void UpdateStorage()
        {
            IEnumerable<GeoItem> listItems = this._soldierEquipModule.StorageList.UnfilteredItems.OfType<GeoItem>();
            ItemStorage listStorage = new ItemStorage();
            foreach (GeoItem item in listItems)
            {
                listStorage.AddItem(item);
            }
            // Both differences are computed before the backing storage is changed, so each one is
            // taken against its state before this write.
            ItemStorage itemsToRemove = this.StorageItems().Except(listStorage);
            ItemStorage itemsToAdd = listStorage.Except(this.StorageItems());
            this.StorageItems().RemoveItems(itemsToRemove);
            this.StorageItems().AddItems(itemsToAdd);
        }

        private void DisplaySoldier(GeoCharacter character, bool updateData = true)
        {
            // With updateData false the soldier lists keep their current contents; only weight and
            // the actor cycle view are refreshed.
            if (updateData)
            {
                this._soldierEquipModule.UpdateData(character.InventoryItems, character.EquipmentItems, character.ArmourItems, null);
            }
            this._soldierEquipModule.RefreshPrimarySoldierWeight(character.CarryWeight.IntMax);
            this._actorCycleModule.DisplaySoldier(character, true, true, true);
        }

        /// <summary>
        /// Reloads from the backing storage on the first call after EnterState, or when the list
        /// has no items collection; otherwise it passes the list's own items back in.
        /// </summary>
        private void RefreshStorage()
        {
            IEnumerable<ICommonItem> listItems = this._soldierEquipModule.StorageList.UnfilteredItems;
            if (this._refreshStorage || listItems == null)
            {
                listItems = this.StorageItems().ToList();
                this._refreshStorage = false;
            }
            this._soldierEquipModule.UpdateData(null, null, null, listItems);
            this._soldierEquipModule.SetStorage(this._soldierEquipModule.GetStorage(), this._faction.GetTotalStorage());
        }

        private void OnGeoRosterSoldiersTabClicked()
        {
            this.Context.View.ToRosterState(GeoRosterFilterMode.Soldiers, false);
        }

        private void OnGeoRosterVehiclesTabClicked()
        {
            this.Context.View.ToRosterState(GeoRosterFilterMode.Vehicles, false);
        }

        private void OnGeoRosterAliensTabClicked()
        {
            this.Context.View.ToAlienContainmentState(true);
        }

        /// <summary>
        /// Stores the chosen item, then opens manufacturing filtered by ManufacturinPredicate to
        /// entries with that item's def.
        /// </summary>
        private void ManufacturingSelected(ICommonItem itemSelected)
        {
            this._selectedItem = itemSelected;
            this.Context.View.ToManufacturingState((IManufacturable e) => this.ManufacturinPredicate(e), null, true);
        }

        private bool ManufacturinPredicate(IManufacturable manufacturable)
        {
            // Entries that are not an ItemDef become null through the cast and fail the match
            // whenever the selected item has a def.
            return this._selectedItem.ItemDef == (manufacturable as ItemDef);
        }

        /// <summary>
        /// Called when the equip module manufactures an item: takes the def's manufacture price
        /// from the faction wallet as a purchase, then returns a new GeoItem of that def.
        /// </summary>
        private ICommonItem ItemManufactureHandler(ItemDef item)
        {
            this._faction.Wallet.Take(item.ManufacturePrice, OperationReason.Purchase);
            return new GeoItem(item, 1, -1, null);
        }

        /// <summary>
        /// Scrapping a weapon first unloads its magazines into the storage list, so the ammunition
        /// is kept. The item is then scrapped by the faction and removed from its slot once empty,
        /// and the soldier is saved and redisplayed only if the slot was one of theirs.
        /// </summary>
        private void ItemScrappedHandler(UIInventorySlot slot, int scrappedAmount)
        {
            GeoItem geoItem = slot.Item as GeoItem;
            if (slot.Item.CommonItemData.Ammo != null)
            {
                foreach (ICommonItem magazine in slot.Item.CommonItemData.Ammo.UnloadMagazines())
                {
                    this._soldierEquipModule.StorageList.AddItem(magazine, null, null);
                }
            }
            this._faction.ScrapItem(geoItem, scrappedAmount);
            if (geoItem.CommonItemData.IsEmpty())
            {
                slot.ParentList.RemoveItem(geoItem, slot);
            }
            this._soldierEquipModule.DeselectSlot();
            if (this._soldierEquipModule.IsSoldierEquipmentSlot(slot))
            {
                this.UpdateSoldierEquipment(this._actorCycleModule.CurrentCharacter);
                this.DisplaySoldier(this._actorCycleModule.CurrentCharacter, true);
            }
            this._soldierEquipModule.SetStorage(this._soldierEquipModule.GetStorage(), this._faction.GetTotalStorage());
            // Storage is written back at once, so the faction storage matches the list after
            // scrapping.
            this.UpdateStorage();
        }

        /// <summary>
        /// In deployment mode the section bar is hidden with alpha 0, stops taking input and
        /// raycasts, and the roster filter buttons are hidden; otherwise all are shown.
        /// </summary>
        private void ShowTabModules()
        {
            bool showSections = !this.Context.View.SetUiInDeploymentMode;
            this._sectionBarModule.GetComponent<CanvasGroup>().interactable = showSections;
            this._sectionBarModule.GetComponent<CanvasGroup>().alpha = (float)(showSections ? 1 : 0);
            this._sectionBarModule.GetComponent<CanvasGroup>().blocksRaycasts = showSections;
            this._rosterTabsModule.ShowFilterButtons(showSections);
        }
    }
}
