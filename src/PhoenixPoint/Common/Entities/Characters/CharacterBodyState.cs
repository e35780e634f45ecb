/*
 * Builds a character's body from its def and tracks which item slots take damage themselves.
 * SetupBodyState must run first. It takes the addons manager from the sibling AddonsComponent and
 * subscribes to its attach and detach events. It then instantiates the body part items, attaches
 * them to the root addon and seeds the health slot set. The event handlers keep that set current
 * as addons come and go, and Done removes them. The query methods walk the root addon lazily on
 * each call, so they reflect whatever is attached when they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Characters
{
    public class CharacterBodyState : DefineableBehavior
    {
        /// <summary>
        /// Slots whose DamageHandler is Slot; being a set, a slot reached both by the attach
        /// handler and by the setup scan is stored once.
        /// </summary>
        private readonly HashSet<ItemSlot> _healthSlots = new HashSet<ItemSlot>();

        /// <summary>
        /// Def and slot name of each subaddon registered as disconnected; this class only appends
        /// to it.
        /// </summary>
        public List<BodyItemData> DisconnectedRecords = new List<BodyItemData>();

        public CharacterBodyStateDef BodyStateDef => this.Def<CharacterBodyStateDef>();

        public CharacterAddonsManager CharacterAddonsManager { get; private set; }

        public CharacterAddonsManagerDef CharacterAddonsManagerDef => CharacterAddonsManager.CharacterAddonsManagerDef;

        public void SetupBodyState()
        {
            var addonsComponent = GetComponent<AddonsComponent>();
            if ((bool)addonsComponent)
            {
                CharacterAddonsManager = (CharacterAddonsManager)addonsComponent.AddonsManager;
                // Subscribed before the body parts are attached below, so no attach event after
                // this point is missed; Done removes both handlers.
                CharacterAddonsManager.AddonAttached += OnAddonAttached;
                CharacterAddonsManager.AddonDetached += OnAddonDetached;
            }
            SetupBodyParts(GameUtl.GameComponent<DefRepository>());
            // Scans every slot present once the body is attached; any slot the attach handler
            // already added is absorbed by the set.
            foreach (var slot in GetSlots().Where((ItemSlot s) => s.DamageHandler == DamageHandler.Slot))
            {
                _healthSlots.Add(slot);
            }
        }

        /// <summary>
        /// Unsubscribing stops the manager from calling back into this component once it is done.
        /// </summary>
        public override void Done()
        {
            base.Done();
            if (CharacterAddonsManager != null)
            {
                CharacterAddonsManager.AddonAttached -= OnAddonAttached;
                CharacterAddonsManager.AddonDetached -= OnAddonDetached;
            }
        }

        private void OnAddonAttached(Addon addon)
        {
            foreach (var item in addon.ProvidedSlots)
            {
                if (item is ItemSlot itemSlot && itemSlot.DamageHandler == DamageHandler.Slot)
                {
                    _healthSlots.Add(itemSlot);
                }
            }
        }

        private void OnAddonDetached(Addon addon)
        {
            foreach (var item in addon.ProvidedSlots)
            {
                // Only a slot-handled slot that was not in the set, and so was never tracked, is
                // logged; removing tracked slots is silent.
                if (item is ItemSlot itemSlot && itemSlot.DamageHandler == DamageHandler.Slot && !_healthSlots.Remove(itemSlot))
                {
                    Debug.LogError($"Health slot {itemSlot} was not removed from the _healthSlots list: {name}", this);
                }
            }
        }

        /// <summary>
        /// Instantiates one item per def in BodyPartsDefs and attaches them all to the root addon
        /// in one call, then validates. A part with group None, or a body with no Upper part, logs
        /// an error but setup carries on.
        /// </summary>
        private void SetupBodyParts(DefRepository repo)
        {
            var instantiatedBody = new List<Item>();
            foreach (var bodyPart in BodyStateDef.BodyPartsDefs)
            {
                var part = repo.Instantiate<Item>(bodyPart);
                instantiatedBody.Add(part);
            }

            CharacterAddonsManager.RootAddon.BulkAttachAddons(instantiatedBody);

            var hasUpperBodyPart = false;
            foreach (var bodyPart in GetAllBodyparts())
            {
                var group = bodyPart.BodyPartAspectDef.Group;
                if (group == BodyPartGroup.None)
                {
                    Debug.LogError(string.Concat(bodyPart.BodyPartAspectDef.name, " doesn't have a group. Group is 'None'. It needs to be either 'Upper' or 'Lower'"), bodyPart.BodyPartAspectDef);
                }
                else if (group == BodyPartGroup.Upper)
                {
                    hasUpperBodyPart = true;
                }
            }

            if (!hasUpperBodyPart)
            {
                Debug.LogError(string.Concat(BodyStateDef.name, " needs a least 1 'Upper' body part, because it can't be hit with melee weapons otherwise"), BodyStateDef);
            }
        }

        /// <summary>
        /// Lazy: yields the aspect of each enumerated item that is a body part TacticalItem and
        /// skips every other item.
        /// </summary>
        public IEnumerable<BodyPartAspect> GetAllBodyparts()
        {
            foreach (var item in CharacterAddonsManager.RootAddon)
            {
                if (item is TacticalItem tacticalItem && tacticalItem.IsBodyPart)
                {
                    yield return tacticalItem.BodyPartAspect;
                }
            }
        }

        public IEnumerable<BodyPartAspect> GetVisibleBodyparts()
        {
            return GetAllBodyparts().Where((BodyPartAspect bp) => bp.OwnerItem.IsVisible);
        }

        /// <summary>
        /// Flattens the slots provided by each item under the root addon, keeping only ItemSlot
        /// instances.
        /// </summary>
        public IEnumerable<ItemSlot> GetSlots()
        {
            foreach (var item in CharacterAddonsManager.RootAddon)
            {
                foreach (var addonSlot in item.ProvidedSlots)
                {
                    if (addonSlot is ItemSlot itemSlot)
                    {
                        yield return itemSlot;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by slot name that returns the first match, or null if none has that name.
        /// </summary>
        public ItemSlot GetSlot(string slotName)
        {
            return GetSlots().FirstOrDefault((ItemSlot s) => s.GetSlotName() == slotName);
        }

        /// <summary>
        /// Returns the set itself, not a copy, so callers see later attach and detach changes.
        /// </summary>
        public IEnumerable<ItemSlot> GetHealthSlots()
        {
            return _healthSlots;
        }

        public IEnumerable<TacticalItem> GetArmourItems()
        {
            var armourTag = CommonHelpers.GetSharedGameTags().ArmorTag;
            return CharacterAddonsManager.RootAddon.OfType<TacticalItem>().Where((TacticalItem item) => item.GameTags.Contains(armourTag));
        }

        /// <summary>
        /// Null when the slot is missing or holds no direct item with exactly this def; items
        /// nested deeper in the slot are not checked.
        /// </summary>
        public TacticalItem GetItem(string slotName, ItemDef itemDef)
        {
            var slot = GetSlot(slotName);
            if (slot == null)
            {
                return null;
            }
            return slot.GetAllDirectItems().FirstOrDefault(i => i.ItemDef == itemDef);
        }

        public void RegisterDisconnectedSubaddon(ItemDef item, string slot)
        {
            DisconnectedRecords.Add(new BodyItemData
            {
                itemDef = item,
                slotName = slot
            });
        }

        /// <summary>
        /// The item must sit in a slot, because its ParentSlot is cast to ItemSlot and read for the
        /// name.
        /// </summary>
        public void RegisterDisconnectedSubaddon(Item item)
        {
            var slot = (ItemSlot)item.ParentSlot;
            DisconnectedRecords.Add(new BodyItemData
            {
                itemDef = item.ItemDef,
                slotName = slot.GetSlotName()
            });
        }

        /// <summary>
        /// Embedded record pairing an item def with the name of the slot it was disconnected from.
        /// </summary>
        [SerializeType(Embedded = true, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
        public struct BodyItemData
        {
            public ItemDef itemDef;

            public string slotName;
        }
    }
}
