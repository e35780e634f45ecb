/*
 * An inventory component for a tactical actor that tracks which of its equipment items is selected
 * and keeps that choice valid as items are added, removed or reach zero health. On entering play
 * it registers the "Holster" and "DrawOut" animation callbacks, optionally copies equipment out of
 * the actor's addon tree into the inventory, and selects the first equipment. Done unregisters the
 * same callbacks. Every selection change goes through SetSelectedEquipment, which moves the
 * zero-health subscription to the new item and raises EquipmentChangedEvent. The animation
 * callbacks move the selected item's model between its holster slot and a suitable slot on its
 * root addon.
 */
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Abilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    public class EquipmentComponent : InventoryComponent
    {
        public delegate void EquipmentChangedHandler(Equipment selectedEquipment);

        public TacticalActor TacticalActor => base.Actor as TacticalActor;

        public EquipmentComponentDef EquipmentComponentDef => Base.Defs.DefineableExtensions.Def<EquipmentComponentDef>(this);

        /// <summary>
        /// Each access filters Items down to Equipment and builds a new list, so changing the
        /// returned list does not change the inventory, and callers inside loops pay for a rebuild
        /// on every access.
        /// </summary>
        public List<Equipment> Equipments => Enumerable.ToList<Equipment>(Enumerable.OfType<Equipment>((IEnumerable)base.Items));

        /// <summary>
        /// Assign through SetSelectedEquipment rather than this setter, or the zero-health
        /// subscription and the selected flag on the items fall out of step.
        /// </summary>
        public Equipment SelectedEquipment { get; protected set; }

        public Weapons.Weapon SelectedWeapon => this.SelectedEquipment as Weapons.Weapon;

        public event EquipmentChangedHandler EquipmentChangedEvent;

        /// <summary>
        /// The animation callbacks are registered before the base call. Body equipment goes through
        /// AddItem, which may already select the first usable item if the actor is in play; the
        /// fallback below then only runs if nothing was selected.
        /// </summary>
        public override void OnActorEnteredPlay(Base.Entities.ActorComponent actor)
        {
            this.TacticalActor.AnimEvents.AddEvent("Holster", new System.Action<UnityEngine.AnimationEvent>(Holster));
            this.TacticalActor.AnimEvents.AddEvent("DrawOut", new System.Action<UnityEngine.AnimationEvent>(DrawOut));
            base.OnActorEnteredPlay(actor);
            if (this.EquipmentComponentDef.ObtainFromBody)
            {
                AddonsManager addonManager = this.TacticalActor.AddonsManager;
                if (addonManager != null && addonManager.RootAddon != null)
                {
                    // The filter is lazy and rebuilds Equipments for each candidate, so an item
                    // added earlier in this loop is skipped if the addon enumeration yields it
                    // again.
                    foreach (Equipment bodyEquipment in GetBodyEquipments(addonManager))
                    {
                        AddItem(bodyEquipment);
                    }
                }
            }
            // This fallback takes the first equipment without checking IsUsable, unlike AddItem
            // and RemoveItem, and makes sure the chosen item has entered play.
            if (this.SelectedEquipment == null && this.Equipments.Count > 0)
            {
                SetSelectedEquipment(Enumerable.First<Equipment>((IEnumerable<Equipment>)this.Equipments));
                if (!this.SelectedEquipment.IsActorInPlay)
                {
                    this.SelectedEquipment.OnActorEnterPlay();
                }
            }
        }

        public override void Done()
        {
            // New delegates for the same method and instance compare equal, so these match the
            // ones registered in OnActorEnteredPlay.
            this.TacticalActor.AnimEvents.RemoveEvent("Holster", new System.Action<UnityEngine.AnimationEvent>(Holster));
            this.TacticalActor.AnimEvents.RemoveEvent("DrawOut", new System.Action<UnityEngine.AnimationEvent>(DrawOut));
            base.Done();
        }

        public IEnumerable<Equipment> GetBodyEquipments(AddonsManager addonManager)
        {
            // Only equipment yielded directly by enumerating the root addon is considered, and
            // items already in the inventory are excluded; the result is evaluated lazily.
            return Enumerable.Where<Equipment>(Enumerable.OfType<Equipment>((IEnumerable)addonManager.RootAddon), (Func<Equipment, bool>)((Equipment e) => !this.Equipments.Contains(e)));
        }

        public override void AddItem(Item item, object source = null)
        {
            Equipment equipment = item as Equipment;
            // The base call runs first so the new item is already in Items when the first usable
            // equipment is searched for below.
            base.AddItem(item, source);
            if (equipment != null)
            {
                equipment.OnAddedToEquipmentComponent(this);
                if (this.SelectedEquipment == null && this.TacticalActor.InPlay)
                {
                    // FirstOrDefault returns null when nothing is usable, which leaves the
                    // selection empty.
                    SetSelectedEquipment(Enumerable.FirstOrDefault<Equipment>((IEnumerable<Equipment>)Equipments, (Func<Equipment, bool>)((Equipment x) => x.IsUsable)));
                }
            }
        }

        /// <summary>
        /// Items are removed from the list directly rather than through the base method; a missing
        /// item is logged but the removal callbacks still run.
        /// </summary>
        public override void RemoveItem(Item item)
        {
            if (!base.Items.Remove(item))
            {
                UnityEngine.Debug.LogError((object)$"Can't remove {item} from EquipmentComponent of actor {base.Actor?.name}", (UnityEngine.Object)this);
            }
            if (item is Equipment equipment)
            {
                if (this.SelectedEquipment == equipment)
                {
                    // The removed item is already out of Items, so it cannot be reselected; with
                    // no usable equipment left the selection becomes null.
                    SetSelectedEquipment(Enumerable.FirstOrDefault<Equipment>((IEnumerable<Equipment>)Equipments, (Func<Equipment, bool>)((Equipment x) => x.IsUsable)));
                }
                equipment.OnRemovedFromEquipmentComponent(this);
            }
            item.OnRemovedFromInventory(this);
            this.OnItemRemovedFromInventory(item);
        }

        private void Holster(UnityEngine.AnimationEvent animEvent)
        {
            // Equipment with HandsToUse of zero is never moved on holster or draw.
            if (this.SelectedEquipment != null && this.SelectedEquipment.HandsToUse != 0)
            {
                AddonSlot holsterSlot = this.SelectedEquipment.HolsterSlot;
                if (holsterSlot == null)
                {
                    UnityEngine.Debug.LogError((object)$"{base.Actor.name} is trying to holster weapon {this.SelectedEquipment}, but holster slot is missing.", (UnityEngine.Object)this.SelectedEquipment.EquipmentDef);
                }
                else
                {
                    this.SelectedEquipment.ForceReattachMeTo(holsterSlot);
                }
            }
        }

        private void DrawOut(UnityEngine.AnimationEvent animEvent)
        {
            if (this.SelectedEquipment != null && this.SelectedEquipment.HandsToUse != 0)
            {
                AddonSlot addonSlot = this.SelectedEquipment.FindSuitableAddonSlotsForMeAt(this.SelectedEquipment.GetRootAddon());
                if (addonSlot == null)
                {
                    UnityEngine.Debug.LogError((object)$"{base.Actor.name} is trying to draw out weapon {this.SelectedEquipment}, but no suitable draw out slot was found.", (UnityEngine.Object)this.SelectedEquipment.EquipmentDef);
                }
                else
                {
                    this.SelectedEquipment.ForceReattachMeTo(addonSlot);
                }
            }
        }

        public bool HasMainEquipment()
        {
            foreach (Equipment equipment in this.Equipments)
            {
                if (equipment.IsMainEquipment)
                {
                    return true;
                }
            }
            return false;
        }

        public float GetAPToUseEquipment(Equipment equipment)
        {
            // Null equipment costs 0 AP.
            return equipment?.ApToUse ?? 0f;
        }

        public IEnumerable<Weapons.Weapon> GetWeapons()
        {
            foreach (Equipment equipment in this.Equipments)
            {
                if (equipment is Weapons.Weapon weapon)
                {
                    yield return weapon;
                }
            }
        }

        public Weapons.Weapon GetWeaponWithMaxDamage(TacticalActor target, AttackType attackType)
        {
            // Starting below zero lets a weapon whose max damage is 0 still be returned; ties keep
            // the earlier weapon, e.g. damages 0, 12, 12 return the second weapon, and no weapons
            // returns null.
            float bestDamage = -1f;
            Weapons.Weapon result = null;
            foreach (Weapons.Weapon weapon in this.GetWeapons())
            {
                float maxDamage = weapon.GetMaxDamage(target, attackType);
                if (maxDamage > bestDamage)
                {
                    bestDamage = maxDamage;
                    result = weapon;
                }
            }
            return result;
        }

        public void SetSelectedEquipment(Equipment equipment)
        {
            // Reselecting the same item, including null over null, raises no event.
            if (equipment == this.SelectedEquipment)
            {
                return;
            }
            Equipment selectedEquipment = this.SelectedEquipment;
            this.SelectedEquipment = equipment;
            if (selectedEquipment != null)
            {
                // The old item is unsubscribed and deselected before the new one is subscribed, so
                // only the current selection can trigger SelectedEquipmentIsDisabled.
                selectedEquipment.DamageImplementation.ReachedZeroHealth -= SelectedEquipmentIsDisabled;
                selectedEquipment.SetSelected(selected: false);
            }
            if (this.SelectedEquipment != null)
            {
                this.SelectedEquipment.DamageImplementation.ReachedZeroHealth += SelectedEquipmentIsDisabled;
                this.SelectedEquipment.SetSelected(selected: true);
            }
            // Handlers receive the new selection, which may be null.
            this.EquipmentChangedEvent?.Invoke(equipment);
        }

        private void SelectedEquipmentIsDisabled(IDamageReceiver receiver, float prevValue, float unclampedValue)
        {
            // The damage arguments are ignored; the selection simply moves to the first usable
            // equipment, or to null.
            this.SetSelectedEquipment(Enumerable.FirstOrDefault<Equipment>((IEnumerable<Equipment>)this.Equipments, (Func<Equipment, bool>)((Equipment x) => x.IsUsable)));
        }

        private void Update()
        {
            this.SelectedEquipment?.UpdateValuesFromIK();
        }
    }
}
