/*
 * Runs the tactical inventory screen for the selected soldier. On entry it fills the soldier-equip
 * UI module with the soldier's backpack items, ready items and either nearby ground containers or
 * the mounted vehicle's inventory, and preselects a friendly partner if the inventory ability
 * targets one. Moves in the UI are kept as per-list added and removed items and only reach the
 * real actors when AttemptMoveItems replays them, either in ExitState or before switching to
 * another partner. Action costs are charged at most once per opening, tracked by
 * _alreadyPayedAbility. EnterState must run before the handlers, and ExitState undoes its
 * subscriptions, listeners and UI toggles.
 */
using Base;
using Base.Core;
using Base.Entities;
using Base.Eventus;
using Base.Input;
using Base.UI;
using Base.Utils;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Home.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels.Missions;
using PhoenixPoint.Tactical.View.ViewModules;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewStates
{
  public class UIStateInventory : TacticalViewState
  {
    /// <summary>
    /// Set only after costs are charged during a partner switch; ShouldApplyCosts then returns
    /// false, so later transfers in the same opening are free and CanPayForTransfer passes.
    /// </summary>
    private bool _alreadyPayedAbility = false;
    /// <summary>
    /// Holds the mount's inventory while the soldier is mounted and null otherwise;
    /// AttemptMoveItems puts dropped items here instead of spawning a drop container.
    /// </summary>
    private InventoryComponent _groundInventory;
    /// <summary>
    /// Partner whose lists fill the secondary panel; stays null when the ability finds no friendly
    /// partner.
    /// </summary>
    private TacticalActor _secondaryActor;
    /// <summary>
    /// Created in SetupGroundMarkers; ExitState removes it by clearing the whole Selection marker
    /// group.
    /// </summary>
    private GroundMarker _charSelectionMarker;

    /// <summary>
    /// Returns false; the Cancel press is handled in OnInputEvent below.
    /// </summary>
    protected override bool ProcessBackToPreviousState => false;

    private UIModuleSoldierEquip _soldierEquipModule => this._tacticalModules.TacticalSoldierEquipModule;

    public TacticalActor PrimaryActor => this.Context?.View?.SelectedActor;

    public InventoryAbility InventoryAbility => this.PrimaryActor?.GetAbility<InventoryAbility>();

    /// <summary>
    /// Reset on entry and read by ShouldApplyCosts: when true, costs apply even if no UI list holds
    /// a pending change.
    /// </summary>
    public bool AnyItemTransferredToFriendly { get; set; }

    protected override void EnterState()
    {
      this.Context.View.MainUILayer.SetActiveState("Inventory");
      this.Context.View.SetInputState("Inventory");
      // Cleared so that each opening of the screen can charge the ability once.
      this._alreadyPayedAbility = false;
      this._soldierEquipModule.StorageList.AllowStacking = false;
      this._soldierEquipModule.Init(null, this.Context.Input);
      this._soldierEquipModule.SetCompactMode(true);
      this._soldierEquipModule.SetManufacturableItems(null, null);
      this._soldierEquipModule.StorageList.AllowStacking = false;
      // Fills the UI lists before the carry weights below are computed.
      this.InitInventory(true);
      this.AnyItemTransferredToFriendly = false;
      // Removed in ExitState; without that, every later opening would add another call of the
      // handler.
      this._soldierEquipModule.OnItemsSwapped += new Action(this.ItemsSwappedHandler);
      VehicleComponent mount = this.PrimaryActor.Mount;
      // A mounted soldier sees the vehicle's inventory in the storage list instead of ground
      // items.
      this._groundInventory = (UnityEngine.Object) mount == (UnityEngine.Object) null ? null : mount.TacticalActorBase.Inventory;
      // Carry weight minus every pickable backpack and ready item. For example, IntValue 20 with
      // backpack items weighing 3 and ready items weighing 5 passes 12 to the module.
      int armorWeight = this.PrimaryActor.CharacterStats.CarryWeight.IntValue;
      foreach (TacticalItem soldierBackpackItem in this.GetSoldierBackpackItems(this.PrimaryActor))
        armorWeight -= soldierBackpackItem.Weight;
      foreach (TacticalItem soldierReadyItem in this.GetSoldierReadyItems(this.PrimaryActor))
        armorWeight -= soldierReadyItem.Weight;
      this._soldierEquipModule.SetPrimaryCharacterArmorWeight(armorWeight);
      this._soldierEquipModule.PrimarySoldierSlot.SetSoldierData((ICommonActor) this.PrimaryActor);
      this._soldierEquipModule.InventoryList.InventoryListFilter = this.PrimaryActor.Inventory.InventoryComponentDef.Filter;
      this._soldierEquipModule.ReadyList.InventoryListFilter = this.PrimaryActor.Equipments.EquipmentComponentDef.Filter;
      // Locks the slot of a hand-held overwatch weapon for the session; ExitState unlocks it.
      this.EnableOverwatchEquipment(false);
      this._soldierEquipModule.ReadyList.ActorHasLostHand = this.PrimaryActor.HasLostHandStatus();
      // Materialized because the lazy query is checked, indexed and counted below.
      List<TacticalActor> partners = this.GetTacticalActors().ToList<TacticalActor>();
      if (partners.Any<TacticalActor>())
      {
        // When _secondaryActor is still null, this only assigns the first partner and loads its
        // lists, with no transfer or weight setup.
        this.OnSelectedSecondarySoldier((ICommonActor) partners.First<TacticalActor>());
        this._soldierEquipModule.SecondarySoldierPanel.SetActive(true);
        this._soldierEquipModule.SecondaryWeightSlider.gameObject.SetActive(true);
        ((Component) this._soldierEquipModule.SecondaryWeightLimit).gameObject.SetActive(true);
        this._soldierEquipModule.SecondarySoldierSlot.SetSoldierData((ICommonActor) this._secondaryActor);
        int slotIndex = 0;
        // Each child of the container is one slot. Slots beyond the partner count are hidden, and
        // partners beyond the slot count get no slot.
        foreach (Transform slot in this._soldierEquipModule.SoldiersContainer.transform)
        {
          if (slotIndex >= partners.Count)
          {
            slot.gameObject.SetActive(false);
          }
          else
          {
            slot.gameObject.SetActive(true);
            TacticalActor tacticalActor = partners[slotIndex];
            SoldierSlotController slotController = ((Component) slot).GetComponent<SoldierSlotController>();
            slotController.SetSoldierData((ICommonActor) tacticalActor);
            // Removing before adding keeps a single subscription across repeated entries, because
            // delegate removal matches the same method on the same target.
            slotController.ActorSelected = (Action<ICommonActor>) Delegate.Remove((Delegate) slotController.ActorSelected, (Delegate) new Action<ICommonActor>(this.OnSelectedSecondarySoldier));
            slotController.ActorSelected = (Action<ICommonActor>) Delegate.Combine((Delegate) slotController.ActorSelected, (Delegate) new Action<ICommonActor>(this.OnSelectedSecondarySoldier));
            // Marks the first slot as the selected tab, matching the partner preselected above.
            if (slotIndex == 0)
            {
              PhoenixGeneralButton slotButton = ((Component) slot).GetComponent<PhoenixGeneralButton>();
              if ((UnityEngine.Object) slotButton != (UnityEngine.Object) null && (UnityEngine.Object) slotButton.TabbingControl != (UnityEngine.Object) null)
                slotButton.TabbingControl.SelectedButton = (PhoenixGeneralButton) slotButton;
            }
            ++slotIndex;
          }
        }
      }
      else
        this._soldierEquipModule.SecondarySoldierPanel.SetActive(false);
      // Runs after the lists are filled so the bars show the loaded items.
      this._soldierEquipModule.RefreshPrimarySoldierWeight(this.PrimaryActor.CharacterStats.CarryWeight.IntMax);
      this._soldierEquipModule.RefreshProficiencies(this.PrimaryActor.GameTags);
      if ((UnityEngine.Object) this._secondaryActor != (UnityEngine.Object) null)
        this._soldierEquipModule.RefreshSecondarySoldierWeight(this._secondaryActor.CharacterStats.CarryWeight.IntMax);
      this.SetupGroundMarkers();
      this.CenterCamera();
      ((Graphic) ((Component) this._soldierEquipModule).GetComponent<UINonDrawingGraphic>()).raycastTarget = true;
      // The warning is shown when action points are short. In that case CanPayForTransfer fails on
      // exit whenever a cost is due, and no change is applied.
      bool actionPointRequirementSatisfied = this.PrimaryActor.GetAbility<InventoryAbility>().ActionPointRequirementSatisfied;
      ((Component) this._soldierEquipModule.WarningMessage).gameObject.SetActive(!actionPointRequirementSatisfied);
      // ExitState removes the same listener, which matches the same method and target.
      this._soldierEquipModule.CloseButton.onClick.AddListener(new UnityAction(this.SwitchToPreviousState));
      ((Component) this._soldierEquipModule.ActionCostMessage).gameObject.SetActive(true);
      this.RefreshCostMessage();
      UIEventDef openInventory = this.Context.LevelController.SharedData.SharedSoundEvents.OpenInventory;
      this.Context.Eventus.PlayEventDirect((BaseEventDef) openInventory, ((Component) this._soldierEquipModule).gameObject);
    }

    /// <summary>
    /// Always runs the three queries, because GetGroundItems also sets the storage label. It pushes
    /// the sets into the module only when initMenu is true, so ExitState passes false to relabel
    /// without refilling.
    /// </summary>
    private void InitInventory(bool initMenu)
    {
      IEnumerable<ItemContainer> itemContainers = this.GetItemContainers();
      HashSet<TacticalItem> soldierBackpackItems = this.GetSoldierBackpackItems(this.PrimaryActor);
      HashSet<TacticalItem> soldierReadyItems = this.GetSoldierReadyItems(this.PrimaryActor);
      HashSet<TacticalItem> groundItems = this.GetGroundItems(itemContainers);
      if (!initMenu)
        return;
      this._soldierEquipModule.UpdateData(soldierBackpackItems, soldierReadyItems, (HashSet<TacticalItem>) null, groundItems);
    }

    private void SetupGroundMarkers()
    {
      // Placed at the soldier's position raised by the view's vertical offset. The visual object
      // is moved to the same point again after it is registered.
      this._charSelectionMarker = new GroundMarker(this.PrimaryActor.TacticalActorView.TacticalActorViewBaseDef.FriendlySelectionUICursor, this.PrimaryActor.Pos + Vector3.up * this.Context.View.GroundMarkerVerticalOffset, 0.0f);
      this.Context.View.Markers.AddGroundMarker(GroundMarkerGroup.Selection, this._charSelectionMarker, false);
      this._charSelectionMarker.VisualObject.transform.position = this.PrimaryActor.Pos + Vector3.up * this.Context.View.GroundMarkerVerticalOffset;
    }

    private void CenterCamera()
    {
      this.PrimaryActor.TacticalActorView.DoCameraChase(false, false, false, false);
    }

    /// <summary>
    /// Order: stop the swap handler, unlock overwatch, uninit the module, then charge the cost and
    /// replay the moves only if they can be paid for. Otherwise the pending UI changes are dropped.
    /// </summary>
    protected override void ExitState()
    {
      this.Context.Eventus.PlayEventDirect((BaseEventDef) this.Context.LevelController.SharedData.SharedSoundEvents.CloseInventory, ((Component) this._soldierEquipModule).gameObject);
      this._soldierEquipModule.OnItemsSwapped -= new Action(this.ItemsSwappedHandler);
      this.EnableOverwatchEquipment(true);
      this._soldierEquipModule.Uninit();
      if (this.CanPayForTransfer())
      {
        if (this.ShouldApplyCosts())
          this.PrimaryActor.GetAbility<InventoryAbility>().ApplyCosts();
        this.AttemptMoveItems();
        this.InitInventory(false);
      }
      this._soldierEquipModule.StorageList.AllowStacking = true;
      // Snapshot of the lazy query taken before any container is destroyed inside the loop.
      foreach (ItemContainer itemContainer in this.GetItemContainers().ToList<ItemContainer>())
      {
        // Restores the flag from the container's definition, then destroys containers left empty,
        // for example after every item in them was picked up.
        itemContainer.DestroyWhenEmpty = itemContainer.ItemContainerDef.DestroyWhenEmpty;
        if (itemContainer.Inventory.Items.Count == 0 && itemContainer.DestroyWhenEmpty)
          ActorSpawner.DestroyActor(itemContainer);
      }
      this.Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.Selection);
      this._soldierEquipModule.SecondaryWeightSlider.gameObject.SetActive(false);
      ((Component) this._soldierEquipModule.SecondaryWeightLimit).gameObject.SetActive(true);
      this._soldierEquipModule.SecondarySoldierPanel.SetActive(false);
      ((Graphic) ((Component) this._soldierEquipModule).GetComponent<UINonDrawingGraphic>()).raycastTarget = false;
      ((Component) this._soldierEquipModule.StorageLabelTextComp).GetComponent<Localize>().enabled = true;
      ((Component) this._soldierEquipModule.WarningMessage).gameObject.SetActive(false);
      ((Component) this._soldierEquipModule.ActionCostMessage).gameObject.SetActive(false);
      this._soldierEquipModule.CloseButton.onClick.RemoveListener(new UnityAction(this.SwitchToPreviousState));
    }

    /// <summary>
    /// Does nothing without an overwatch status or when the overwatch weapon is mounted to the
    /// body. Such weapons are never in the ready list, because GetSoldierReadyItems skips
    /// body-mounted equipment.
    /// </summary>
    private void EnableOverwatchEquipment(bool enable)
    {
      OverwatchStatus status = this.PrimaryActor.Status.GetStatus<OverwatchStatus>();
      if (status == null || status.GetWeapon().IsMountedToBody)
        return;
      // Finds the ready slot holding that weapon by reference equality.
      UIInventorySlot inventorySlot = this._soldierEquipModule.ReadyList.Slots.First<UIInventorySlot>((Func<UIInventorySlot, bool>) (s => (object) s.Item == (object) status.GetWeapon()));
      inventorySlot.EventHandlersEnabled = enable;
      inventorySlot.Compatible = enable;
    }

    protected override bool OnInputEvent(InputEvent ev)
    {
      // Only a pressed Cancel is consumed; other input passes on to other handlers.
      if (ev.Type != InputEventType.Pressed || ev.Name != "Cancel")
        return false;
      // The module gets the first chance to handle Cancel; if it declines, the whole view state is
      // reset.
      if (!this._soldierEquipModule.OnCancelInputHandler())
        this.Context.View.ResetViewState();
      return true;
    }

    /// <summary>
    /// True when nothing is due or the soldier has the action points for it.
    /// </summary>
    private bool CanPayForTransfer()
    {
      return !this.ShouldApplyCosts() || this.PrimaryActor.GetAbility<InventoryAbility>().ActionPointRequirementSatisfied;
    }

    /// <summary>
    /// False when there is no soldier or costs were already paid in this opening.
    /// </summary>
    private bool ShouldApplyCosts()
    {
      if ((UnityEngine.Object) this.PrimaryActor == (UnityEngine.Object) null || this._alreadyPayedAbility)
        return false;
      // Charges when a transfer to a friendly was flagged, items were added to the primary ready
      // or backpack list, or items were taken from storage. Removing from the primary lists alone,
      // such as dropping to the ground, does not count.
      if (this.AnyItemTransferredToFriendly || this._soldierEquipModule.ReadyList.GetAddedItems().Any<ICommonItem>() || this._soldierEquipModule.InventoryList.GetAddedItems().Any<ICommonItem>() || this._soldierEquipModule.StorageList.GetRemovedItems().Any<ICommonItem>())
        return true;
      // Additions to the partner's lists count only while a partner is selected.
      return (UnityEngine.Object) this._secondaryActor != (UnityEngine.Object) null && (this._soldierEquipModule.SecondaryReadyList.GetAddedItems().Any<ICommonItem>() || this._soldierEquipModule.SecondaryInventoryList.GetAddedItems().Any<ICommonItem>());
    }

    private HashSet<TacticalItem> GetSoldierBackpackItems(TacticalActor actor)
    {
      HashSet<TacticalItem> soldierBackpackItems = new HashSet<TacticalItem>();
      // Only pickable items; anything else never appears in the UI.
      soldierBackpackItems.AddRange<TacticalItem>(((IEnumerable) actor.Inventory.Items).OfType<TacticalItem>().Where<TacticalItem>((Func<TacticalItem, bool>) (item => item.IsPickable)));
      return soldierBackpackItems;
    }

    private HashSet<TacticalItem> GetSoldierReadyItems(TacticalActor actor)
    {
      HashSet<TacticalItem> soldierReadyItems = new HashSet<TacticalItem>();
      // Pickable equipment that is not mounted to the body.
      soldierReadyItems.AddRange<TacticalItem>(((IEnumerable<Equipment>) actor.Equipments.Equipments).Where<Equipment>((Func<Equipment, bool>) (eq => eq.IsPickable)).Where<Equipment>((Func<Equipment, bool>) (eq => !eq.IsMountedToBody)));
      // Items held by the equipment component that are not Equipment, added without the pickable
      // check. The HashSet drops duplicates.
      soldierReadyItems.AddRange<TacticalItem>(((IEnumerable) actor.Equipments.Items).OfType<TacticalItem>().Where<TacticalItem>((Func<TacticalItem, bool>) (i => !(i is Equipment))));
      return soldierReadyItems;
    }

    /// <summary>
    /// Gathers the storage list's source and sets its label as a side effect: the localized ground
    /// term when unmounted, the vehicle's display name with localization disabled when mounted.
    /// </summary>
    private HashSet<TacticalItem> GetGroundItems(IEnumerable<ItemContainer> itemContainers)
    {
      HashSet<TacticalItem> groundItems = new HashSet<TacticalItem>();
      VehicleComponent mount = this.PrimaryActor.Mount;
      if ((UnityEngine.Object) mount == (UnityEngine.Object) null)
      {
        groundItems.AddRange<TacticalItem>(((IEnumerable) this.GetItemsInItemContainers(itemContainers)).OfType<TacticalItem>().Where<TacticalItem>((Func<TacticalItem, bool>) (item => item.IsPickable)));
        ((Component) this._soldierEquipModule.StorageLabelTextComp).GetComponent<Localize>().Term = this._soldierEquipModule.GroundString.LocalizationKey;
      }
      else
      {
        groundItems.AddRange<TacticalItem>(((IEnumerable) mount.TacticalActorBase.Inventory.Items).OfType<TacticalItem>().Where<TacticalItem>((Func<TacticalItem, bool>) (item => item.IsPickable)));
        ((Component) this._soldierEquipModule.StorageLabelTextComp).GetComponent<Localize>().enabled = false;
        this._soldierEquipModule.StorageLabelTextComp.text = mount.TacticalActorBase.DisplayName;
      }
      return groundItems;
    }

    /// <summary>
    /// Lazy enumeration over the ability's targets. It skips components whose exact type is
    /// EquipmentComponent; subclasses still pass because GetType is compared directly.
    /// </summary>
    private IEnumerable<InventoryComponent> GetInventoryComponents()
    {
      if ((UnityEngine.Object) this.PrimaryActor == (UnityEngine.Object) null)
        yield break;
      foreach (TacticalAbilityTarget target in this.PrimaryActor.GetAbility<InventoryAbility>().GetTargets())
      {
        InventoryComponent c = target.InventoryComponent;
        if (c.GetType() != typeof (EquipmentComponent))
          yield return c;
      }
    }

    private IEnumerable<TacticalActor> GetTacticalActors()
    {
      foreach (InventoryComponent c in this.GetInventoryComponents())
      {
        TacticalActor actor = c.Actor as TacticalActor;
        // Keeps living friendly actors that have an inventory ability and no "terminal" trait,
        // excluding the soldier and the vehicle the soldier is mounted in.
        if ((UnityEngine.Object) actor != (UnityEngine.Object) null && !actor.IsDead && !actor.HasAbilityTrait("terminal") && (UnityEngine.Object) actor != (UnityEngine.Object) this.PrimaryActor && (UnityEngine.Object) actor != (UnityEngine.Object) this.PrimaryActor.Status.GetStatus<MountedStatus>()?.Vehicle.TacticalActorBase && actor.GetAbility<InventoryAbility>() != null && actor.RelationTo((TacticalActorBase) this.PrimaryActor) == FactionRelation.Friend)
          yield return actor;
      }
    }

    private IEnumerable<ItemContainer> GetItemContainers()
    {
      foreach (InventoryComponent c in this.GetInventoryComponents())
      {
        // Only targets whose owning actor is an item container, such as ground drops.
        ItemContainer container = c.Actor as ItemContainer;
        if ((UnityEngine.Object) container != (UnityEngine.Object) null)
          yield return container;
      }
    }

    private IEnumerable<Item> GetItemsInItemContainers(
      IEnumerable<ItemContainer> itemContainers)
    {
      foreach (ItemContainer itemContainer in itemContainers)
      {
        foreach (Item item in itemContainer.Inventory.Items)
          yield return item;
      }
    }

    /// <summary>
    /// Replays the pending UI diff: all removals (primary backpack, primary ready, ground pickups,
    /// partner lists), then partner additions, primary additions and finally drops. Removing first
    /// takes an item out of its source before it is added elsewhere.
    /// </summary>
    private void AttemptMoveItems()
    {
      foreach (Item item in this._soldierEquipModule.InventoryList.GetRemovedItems().OfType<Item>())
      {
        Debug.Log((object) string.Format("Removing {0} from backpack of actor {1} from inventory menu.", (object) item, (object) this.PrimaryActor));
        this.PrimaryActor.Inventory.RemoveItem(item);
      }
      foreach (Item item in this._soldierEquipModule.ReadyList.GetRemovedItems().OfType<Item>())
      {
        Debug.Log((object) string.Format("Removing {0} from ready list of actor {1} from inventory menu.", (object) item, (object) this.PrimaryActor));
        this.PrimaryActor.Equipments.RemoveItem(item);
      }
      foreach (Item item in this._soldierEquipModule.StorageList.GetRemovedItems().OfType<Item>())
      {
        Debug.Log((object) string.Format("Picking {0} from ground from inventory menu.", (object) item));
        // Removes the item from whichever component still holds it, such as a ground container or
        // another soldier's inventory.
        item.InventoryComponent.RemoveItem(item);
      }
      if ((UnityEngine.Object) this._secondaryActor != (UnityEngine.Object) null)
      {
        foreach (Item item in this._soldierEquipModule.SecondaryInventoryList.GetRemovedItems().OfType<Item>())
        {
          Debug.Log((object) string.Format("Removing {0} from backpack of actor {1} from inventory menu.", (object) item, (object) this._secondaryActor));
          this._secondaryActor.Inventory.RemoveItem(item);
        }
        foreach (Item item in this._soldierEquipModule.SecondaryReadyList.GetRemovedItems().OfType<Item>())
        {
          Debug.Log((object) string.Format("Removing {0} from ready list of actor {1} from inventory menu.", (object) item, (object) this._secondaryActor));
          this._secondaryActor.Equipments.RemoveItem(item);
        }
        foreach (Item item in this._soldierEquipModule.SecondaryInventoryList.GetAddedItems().OfType<Item>())
        {
          Debug.Log((object) string.Format("Adding {0} to backpack of actor {1} from inventory menu.", (object) item, (object) this._secondaryActor));
          this._secondaryActor.Inventory.AddItem(item, null);
        }
        foreach (Item item in this._soldierEquipModule.SecondaryReadyList.GetAddedItems().OfType<Item>())
        {
          Debug.Log((object) string.Format("Adding {0} to ready list of actor {1} from inventory menu.", (object) item, (object) this._secondaryActor));
          this._secondaryActor.Equipments.AddItem(item, null);
        }
      }
      foreach (Item item in this._soldierEquipModule.InventoryList.GetAddedItems().OfType<Item>())
      {
        Debug.Log((object) string.Format("Adding {0} to backpack of actor {1} from inventory menu.", (object) item, (object) this.PrimaryActor));
        this.PrimaryActor.Inventory.AddItem(item, null);
      }
      foreach (Item item in this._soldierEquipModule.ReadyList.GetAddedItems().OfType<Item>())
      {
        Debug.Log((object) string.Format("Adding {0} to ready list of actor {1} from inventory menu.", (object) item, (object) this.PrimaryActor));
        this.PrimaryActor.Equipments.AddItem(item, null);
      }
      foreach (TacticalItem item in this._soldierEquipModule.StorageList.GetAddedItems().OfType<TacticalItem>())
      {
        Debug.Log((object) string.Format("Dropping {0} to ground from inventory menu.", (object) item));
        // While mounted, drops go into the vehicle's inventory. Otherwise Drop places them using
        // the level's drop container definition.
        if ((UnityEngine.Object) this._groundInventory != (UnityEngine.Object) null)
          this._groundInventory.AddItem((Item) item, null);
        else
          item.Drop(this.PrimaryActor.TacticalLevel.SharedData.DropDownItemContainerDef, this.PrimaryActor);
      }
    }

    /// <summary>
    /// Called from ItemsSwappedHandler but currently does nothing.
    /// </summary>
    private void RefreshEncumbranceInformationText()
    {
    }

    /// <summary>
    /// Switching partners first commits the pending changes made with the old partner, so the UI
    /// diff never mixes two partners. The new partner's panel data is then loaded.
    /// </summary>
    private void OnSelectedSecondarySoldier(ICommonActor selectedSoldier)
    {
      TacticalActor tacticalActor = selectedSoldier as TacticalActor;
      // Unity object truthiness: true only for a live previous partner.
      if ((bool) (UnityEngine.Object) this._secondaryActor)
      {
        if (this.CanPayForTransfer())
        {
          if (this.ShouldApplyCosts())
          {
            // The flag makes ShouldApplyCosts false from now on, so ExitState will not charge
            // again.
            this.PrimaryActor.GetAbility<InventoryAbility>().ApplyCosts();
            this._alreadyPayedAbility = true;
          }
          this.AttemptMoveItems();
          // Reloads the lists from the actors' inventories, which were updated by the moves above.
          // If the moves cannot be paid for, the reload alone discards them.
          this.InitInventory(true);
        }
        else
          this.InitInventory(true);
        // Same remaining-weight calculation as in EnterState, applied to the newly selected
        // partner.
        int armorWeight = tacticalActor.CharacterStats.CarryWeight.IntValue;
        foreach (TacticalItem soldierBackpackItem in this.GetSoldierBackpackItems(tacticalActor))
          armorWeight -= soldierBackpackItem.Weight;
        foreach (TacticalItem soldierReadyItem in this.GetSoldierReadyItems(tacticalActor))
          armorWeight -= soldierReadyItem.Weight;
        this._soldierEquipModule.SetSecondaryCharacterArmorWeight(armorWeight);
        this._soldierEquipModule.SecondaryInventoryList.InventoryListFilter = tacticalActor.Inventory.InventoryComponentDef.Filter;
        this._soldierEquipModule.SecondaryReadyList.InventoryListFilter = tacticalActor.Equipments.EquipmentComponentDef.Filter;
        this._soldierEquipModule.SecondaryReadyList.ActorHasLostHand = tacticalActor.HasLostHandStatus();
      }
      this._secondaryActor = selectedSoldier as TacticalActor;
      HashSet<TacticalItem> soldierBackpackItems = this.GetSoldierBackpackItems(this._secondaryActor);
      HashSet<TacticalItem> soldierReadyItems = this.GetSoldierReadyItems(this._secondaryActor);
      this._soldierEquipModule.UpdateSecondaryData(soldierBackpackItems, soldierReadyItems);
      if (!((UnityEngine.Object) this._secondaryActor != (UnityEngine.Object) null))
        return;
      this._soldierEquipModule.SecondarySoldierSlot.SetSoldierData((ICommonActor) this._secondaryActor);
      this._soldierEquipModule.RefreshSecondarySoldierWeight(this._secondaryActor.CharacterStats.CarryWeight.IntMax);
    }

    /// <summary>
    /// Raised by the module after each swap; refreshes both weight bars and the cost text.
    /// </summary>
    private void ItemsSwappedHandler()
    {
      this.RefreshEncumbranceInformationText();
      this._soldierEquipModule.RefreshPrimarySoldierWeight(this.PrimaryActor.CharacterStats.CarryWeight.IntMax);
      if ((UnityEngine.Object) this._secondaryActor != (UnityEngine.Object) null)
        this._soldierEquipModule.RefreshSecondarySoldierWeight(this._secondaryActor.CharacterStats.CarryWeight.IntMax);
      this.RefreshCostMessage();
    }

    private void RefreshCostMessage()
    {
      InventoryAbility ability = this.PrimaryActor.GetAbility<InventoryAbility>();
      Localize costLocalize = ((Component) this._soldierEquipModule.ActionCostMessage).GetComponent<Localize>();
      // Shows the no-cost term when the ability reports that costs do not apply or its fractional
      // action point cost is within 1e-5 of zero. Otherwise the standard term appears only while
      // ShouldApplyCosts would charge.
      if (!ability.ShouldApplyCosts((object) true) || Base.Utils.Maths.Utl.IsZero(ability.FractActionPointCost, 1E-05f))
        costLocalize.SetTerm(this._soldierEquipModule.NoActioncostString.LocalizationKey);
      else if (this.ShouldApplyCosts())
        costLocalize.SetTerm(this._soldierEquipModule.StandardActioncostString.LocalizationKey);
      else
        costLocalize.SetTerm(this._soldierEquipModule.NoActioncostString.LocalizationKey);
    }
  }
}
