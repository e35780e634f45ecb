/*
 * Shows actor-view notifications when the actor's visible equipment or body parts reach zero
 * health or recover from it. On entering play it subscribes to damage events for each visible
 * TacticalItem enumerated from the root addon, and it follows the addons manager's visibility
 * changes to add or drop subscriptions; exiting play reverses both. Items whose parent slot uses
 * slot damage handling are tracked through one subscription per slot shared by all its items,
 * while other items are subscribed one by one. OnActorInitialized has to run first, because the
 * other lifecycle callbacks read TacticalActor.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Common.Entities.Addons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
  public class TacticalActorNotificationsComp : MonoBehaviour, IActorLifecycleListener
  {
    /// <summary>
    /// Slots already subscribed to, so each slot's handlers are attached once no matter how many
    /// items share it.
    /// </summary>
    private HashSet<ItemSlot> _trackedSlots = new HashSet<ItemSlot>();
    /// <summary>
    /// Items subscribed to one by one, kept to stop a second subscription to the same item.
    /// </summary>
    private HashSet<TacticalItem> _trackedItems = new HashSet<TacticalItem>();
    /// <summary>
    /// Items counted under a slot subscription; on removal they show whether any item still needs
    /// its slot tracked.
    /// </summary>
    private HashSet<TacticalItem> _slotTrackedItems = new HashSet<TacticalItem>();
    public TacticalActor TacticalActor { get; protected set; }
    
    public void OnActorInitialized(ActorComponent actor)
    {
      this.TacticalActor = (TacticalActor) actor;
    }

    public void OnActorEnteredPlay(ActorComponent actor)
    {
      foreach (Addon addon in this.TacticalActor.BodyState.CharacterAddonsManager.RootAddon)
        StartTrackingAddon(addon);
      this.TacticalActor.BodyState.CharacterAddonsManager.AddonVisibilityChanged += OnAddonVisibilityChanged;
    }

    public void OnActorExitedPlay(ActorComponent actor)
    {
      foreach (Addon addon in this.TacticalActor.BodyState.CharacterAddonsManager.RootAddon)
        StopTrackingAddon(addon);
      this.TacticalActor.BodyState.CharacterAddonsManager.AddonVisibilityChanged -= OnAddonVisibilityChanged;
    }

    
    private void OnBodyPartBroken(IDamageReceiver receiver, float prevValue, float unclampedValue)
    {
      TacticalItem tacticalItem = (TacticalItem) receiver;
      this.TacticalActor?.TacticalActorView.ShowNotification("BodyPartDisabled", (object) tacticalItem.ParentSlot);
    }

    private void OnBodyPartRestored(IDamageReceiver receiver, float prevValue, float unclampedValue)
    {
      TacticalItem tacticalItem = (TacticalItem) receiver;
      this.TacticalActor?.TacticalActorView.ShowNotification("BodyPartEnabled", (object) tacticalItem.ParentSlot);
    }

    private void OnBodySlotBroken(IDamageReceiver receiver, float prevValue, float unclampedValue)
    {
      // Slot handlers pass the slot itself, not an item, as the part that broke or came back.
      ItemSlot slot = receiver as ItemSlot;
      this.TacticalActor?.TacticalActorView.ShowNotification("BodyPartDisabled", (object) slot);
    }

    private void OnBodySlotRestored(IDamageReceiver receiver, float prevValue, float unclampedValue)
    {
      ItemSlot slot = receiver as ItemSlot;
      this.TacticalActor?.TacticalActorView.ShowNotification("BodyPartEnabled", (object) slot);
    }
    
    private void OnItemBroken(IDamageReceiver receiver, float prevValue, float unclampedValue)
    {
      TacticalItem near = receiver as TacticalItem;
      // The UnityEngine.Object bool conversion is false both for null and for a destroyed actor.
      if ((bool) (Object) this.TacticalActor)
      {
        // Two notifications are shown: damage with the health value from before the break, then
        // disabled.
        this.TacticalActor.TacticalActorView.ShowNotification("EquipmentDamaged", (object) near, (object) prevValue, (object) false);
        this.TacticalActor.TacticalActorView.ShowNotification("EquipmentDisabled", (object) near, (object) true);
      }
    }

    private void OnAddonVisibilityChanged(Addon addon)
    {
      if (addon.IsVisible)
        StartTrackingAddon(addon);
      else
        StopTrackingAddon(addon);
    }

    private void StartTrackingAddon(Addon addon)
    {
      TacticalItem tacticalItem = addon as TacticalItem;
      // Hidden items are left out here; OnAddonVisibilityChanged picks them up once they become
      // visible.
      if (tacticalItem == null || !tacticalItem.IsVisible)
        return;

      ItemSlot itemSlot = tacticalItem.ParentItemSlot;
      // Slot-handled items are still recorded one by one, so StopTrackingAddon can tell when the
      // last item of the slot is gone.
      if (itemSlot != null && itemSlot.DamageHandler == DamageHandler.Slot)
      {
        _slotTrackedItems.Add(tacticalItem);
        if (!_trackedSlots.Contains(itemSlot))
        {
          itemSlot.DamageImplementation.ReachingZeroHealth += OnBodySlotBroken;
          itemSlot.DamageImplementation.NoLongerAtZeroHealth += OnBodySlotRestored;
          _trackedSlots.Add(itemSlot);
        }
        return;
      }


      if (_trackedItems.Contains(tacticalItem))
      {
        // A second subscription would attach the handlers twice and show every notification twice,
        // so it is logged and skipped.
        Debug.LogError($"Trying to start tracking item {tacticalItem}, but it is already tracked.");
        return;
      }

      _trackedItems.Add(tacticalItem);

      // Body parts get both broken and restored notifications; other equipment gets only a broken
      // one.
      if (tacticalItem.IsBodyPart)
      {
        tacticalItem.DamageImplementation.ReachingZeroHealth += OnBodyPartBroken;
        tacticalItem.DamageImplementation.NoLongerAtZeroHealth += OnBodyPartRestored;
      }
      else
      {
        tacticalItem.DamageImplementation.ReachingZeroHealth += OnItemBroken;
      }
    }

    private void StopTrackingAddon(Addon addon)
    {
      // Unlike StartTrackingAddon, visibility is not checked, so an addon that has just turned
      // invisible can still be dropped.
      TacticalItem tacticalItem = addon as TacticalItem;
      if (tacticalItem == null)
        return;

      ItemSlot itemSlot = tacticalItem.ParentItemSlot;
      if (itemSlot != null && itemSlot.DamageHandler == DamageHandler.Slot)
      {
        _slotTrackedItems.Remove(tacticalItem);
        // Example: two items share one slot; removing the first leaves the other in
        // _slotTrackedItems, so the slot stays subscribed, and removing the second unsubscribes
        // it.
        if (_trackedSlots.Contains(itemSlot) && !_slotTrackedItems.Any(i => i.ParentItemSlot == itemSlot))
        {
          itemSlot.DamageImplementation.ReachingZeroHealth -= OnBodySlotBroken;
          itemSlot.DamageImplementation.NoLongerAtZeroHealth -= OnBodySlotRestored;
          _trackedSlots.Remove(itemSlot);
        }
        return;
      }

      // Items that are not tracked return here, so a repeated stop call has no effect.
      if (!_trackedItems.Contains(tacticalItem))
        return;
      _trackedItems.Remove(tacticalItem);

      if (tacticalItem.IsBodyPart)
      {
        tacticalItem.DamageImplementation.ReachingZeroHealth -= OnBodyPartBroken;
        tacticalItem.DamageImplementation.NoLongerAtZeroHealth -= OnBodyPartRestored;
      }
      else
      {
        tacticalItem.DamageImplementation.ReachingZeroHealth -= OnItemBroken;
      }
    }
  }
}
