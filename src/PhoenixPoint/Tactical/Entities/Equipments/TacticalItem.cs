/*
 * A tactical-mission item that can be carried, mounted on an actor's body, damaged, disabled,
 * dropped and destroyed. Init builds aspects from the def, sets health and armor on
 * DamageImplementation, and hooks Attached and Detaching. Those hooks lead to OnActorEnterPlay and
 * OnActorExitPlay, which register stats and subscribe to zero-health events. Damage is routed by
 * the parent slot's DamageHandler: to the slot, up to the owning item, or into this item's own
 * DamageImplementation. At zero health SetToDisabled applies the def's disable behavior and tells
 * provided slots, and regaining health calls SetToEnable. Charges live in CommonItemData, whose
 * change event can destroy a consumable while the item is in an inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionEffects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    /// <summary>
    /// Health and armor are not stored here. They are read from DamageImplementation, so every
    /// damage, stat and enable check in this class goes through that shared object.
    /// </summary>
    public class TacticalItem : Item, IDamageReceiver, IDamageable, StatHolder, ICommonItem
    {
        public TacticalItemDef TacticalItemDef
        {
            get
            {
                // The explicit cast throws if BaseDef is some other def type, and yields null only
                // when BaseDef itself is null.
                return (TacticalItemDef)this.BaseDef;
            }
        }

        public TacticalActorBase TacticalActorBase
        {
            get
            {
                // The as-cast yields null both when there is no actor and when the actor is not a
                // TacticalActorBase.
                return this.Actor as TacticalActorBase;
            }
        }

        public TacticalActor TacticalActor
        {
            get
            {
                return this.Actor as TacticalActor;
            }
        }

        public BodyPartAspect BodyPartAspect { get; private set; }

        public bool IsBodyPart
        {
            get
            {
                return this.BodyPartAspect != null;
            }
        }

        public BashingAspect BashingAspect { get; private set; }

        public bool HasBashingAspect
        {
            get
            {
                return this.BashingAspect != null;
            }
        }

        public IList<string> Traits
        {
            get
            {
                return this.TacticalItemDef.Traits;
            }
        }

        public int HandsToUse
        {
            get
            {
                return this.TacticalItemDef.HandsToUse;
            }
        }

        public int Weight
        {
            get
            {
                return this.TacticalItemDef.Weight;
            }
        }

        public StatModification WeightCarryWeightModification
        {
            get
            {
                // A new modification is built on each read. It adds the def's Weight to the
                // CarryWeight stat, with the def as its source.
                return new StatModification(StatModificationType.Add, StatModificationTarget.CarryWeight.ToString(), (float)this.Weight, this.TacticalItemDef, (float)this.Weight);
            }
        }

        public int ChargesMax
        {
            get
            {
                return this.TacticalItemDef.ChargesMax;
            }
        }

        public bool InfiniteCharges
        {
            get
            {
                // Zero or a negative ChargesMax means unlimited use. For example, with ChargesMax
                // 0 and 0 current charges, HasCharges is still true.
                return this.ChargesMax <= 0;
            }
        }

        public bool HasCharges
        {
            get
            {
                return this.CommonItemData.CurrentCharges > 0 || this.InfiniteCharges;
            }
        }

        public bool IsPickable
        {
            get
            {
                return this.TacticalItemDef.IsPickable;
            }
        }

        public bool IsMountedToBody
        {
            get
            {
                return this.TacticalItemDef.IsMountedToBody;
            }
        }

        public bool IsThrowable
        {
            get
            {
                return this.TacticalItemDef.IsThrowable;
            }
        }

        public bool IsConsumable
        {
            get
            {
                return this.TacticalItemDef.IsConsumable;
            }
        }

        public bool DestroyWhenUsed
        {
            get
            {
                return this.TacticalItemDef.DestroyWhenUsed;
            }
        }

        public bool DestroyAtZeroCharges
        {
            get
            {
                return this.TacticalItemDef.DestroyAtZeroCharges;
            }
        }

        public bool DropOnActorDeath
        {
            get
            {
                return this.TacticalItemDef.DropOnActorDeath;
            }
        }

        public bool Enabled
        {
            get
            {
                // The item counts as enabled when health is above 1e-5, or when max health is
                // below 1e-5. So a def with 0 hit points is never treated as disabled, even at 0
                // health.
                return (float)this.GetHealth() > 1E-05f || (float)this.GetHealth().Max < 1E-05f;
            }
        }

        [SerializeMember(SerializeMode = SerializeMode.WriteOnly)]
        public CommonItemData CommonItemData
        {
            get
            {
                return this._commonItemData;
            }
        }

        public ItemSlot ParentItemSlot
        {
            get
            {
                return this.ParentSlot as ItemSlot;
            }
        }

        public bool IsActorInPlay
        {
            get
            {
                // Being in play is read from whether DamageImplementation holds an actor, which
                // OnActorEnterPlay passes in. OnAttached and OnDetaching check this so they do not
                // enter or exit play twice.
                return this.DamageImplementation.GetActor() != null;
            }
        }

        public string DisplayName
        {
            get
            {
                // The parent slot's view element wins over the def's (see GetVisualElement). The
                // name is null when neither exists.
                ViewElementDef visualElement = this.GetVisualElement();
                if (visualElement == null)
                {
                    return null;
                }
                return visualElement.DisplayName1.Localize(null);
            }
        }

        public bool IndividualContainerWhenDropped
        {
            get
            {
                return this.TacticalItemDef.IndividualContainerWhenDropped;
            }
        }

        public IEnumerable<StatHolder> PrivateProxyStatHolders
        {
            get
            {
                // Returns null rather than an empty sequence, so callers must test for null before
                // enumerating.
                return null;
            }
        }

        /// <summary>
        /// Filled only by SetupAspects during Init, with at most one body-part aspect and one
        /// bashing aspect. The enter-play, exit-play, enable and disable paths all loop over this
        /// list.
        /// </summary>
        public List<TacticalItemAspectBase> Aspects { get; } = new List<TacticalItemAspectBase>();

        /// <summary>
        /// Builds a fresh item from the given def and ignores this instance's state. Init receives
        /// a null repository.
        /// </summary>
        public ICommonItem Create(ItemDef def)
        {
            TacticalItem tacticalItem = new TacticalItem();
            tacticalItem.Init(def, null);
            return tacticalItem;
        }

        public ItemData ToItemData()
        {
            // Health and armor are stored as their current values, not their maxima, and
            // CommonItemData then writes its own fields into the same record.
            ItemData itemData = new ItemData
            {
                ItemDef = this.ItemDef,
                Health = (float)this.GetHealth().Value,
                Armor = (float)this.GetArmor().Value,
                OwnTags = this.OwnTags.GetRawTags()
            };
            this.CommonItemData.SaveItemData(itemData);
            return itemData;
        }

        public bool ShouldRegisterInActor()
        {
            // The item's own health and armor are registered on the actor's status only if it sits
            // in a slot whose handler is AttachedItem and it is either a body part or attached to
            // a main addon.
            return this.ParentItemSlot != null && this.ParentItemSlot.DamageHandler == DamageHandler.AttachedItem && (this.IsBodyPart || this.MainAddon != null);
        }

        public ViewElementDef GetVisualElement()
        {
            // A slot's own visual element overrides the item's, so one item def can look different
            // depending on where it is mounted.
            if (this.ParentItemSlot != null)
            {
                ViewElementDef visualElement = this.ParentItemSlot.GetVisualElement();
                if (visualElement != null)
                {
                    return visualElement;
                }
            }
            TacticalItemDef tacticalItemDef = this.TacticalItemDef;
            if (tacticalItemDef == null)
            {
                return null;
            }
            return tacticalItemDef.ViewElementDef;
        }

        public IEnumerable<ItemSlot> ProvidedItemSlots()
        {
            // Lazily filters ProvidedSlots down to ItemSlot instances. Other slot kinds are
            // skipped.
            foreach (ItemSlot itemSlot in this.ProvidedSlots.OfType<ItemSlot>())
            {
                yield return itemSlot;
            }
        }

        public override void Init(BaseDef def, DefRepository repo)
        {
            // The base Init must run first because TacticalItemDef and the aspects depend on
            // BaseDef being set.
            base.Init(def, repo);
            this.SetupAspects(repo);
            // DamageImplementation is initialised before the health and armor setters below,
            // because GetHealth and GetArmor read their stats from it.
            this.DamageImplementation.Init();
            this.GetHealth().SetMax(this.TacticalItemDef.HitPoints, true);
            this.GetHealth().RoundingMode = StatRoundingMode.Ceil;
            // Setting the maximum from the def and then filling to it means a new item starts at
            // full health and armor.
            this.GetHealth().SetToMax();
            this.GetArmor().SetMax(this.TacticalItemDef.Armor, true);
            this.GetArmor().SetToMax();
            // The addon argument is ignored. Attaching and detaching simply forward to OnAttached
            // and OnDetaching, which decide whether the item enters or leaves play.
            this.Attached += delegate (Addon addon)
            {
                this.OnAttached();
            };
            this.Detaching += delegate (Addon addon)
            {
                this.OnDetaching();
            };
            // Created last, after the stats are set up. Clone later replaces this instance with a
            // copy.
            this._commonItemData = new CommonItemData(this, 1, -1, null);
        }

        private void SetupAspects(DefRepository repo)
        {
            // Uses the def reference's implicit truth test. An aspect is created only when the def
            // names one, and the instance is told its owner before it joins Aspects.
            if (this.TacticalItemDef.BodyPartAspectDef)
            {
                this.BodyPartAspect = repo.Instantiate<BodyPartAspect>(this.TacticalItemDef.BodyPartAspectDef, null, default(Vector3?), default(Quaternion?), false);
                this.BodyPartAspect.SetOwnerItem(this);
                this.Aspects.Add(this.BodyPartAspect);
            }
            if (this.TacticalItemDef.BashingAspectDef)
            {
                this.BashingAspect = repo.Instantiate<BashingAspect>(this.TacticalItemDef.BashingAspectDef, null, default(Vector3?), default(Quaternion?), false);
                this.BashingAspect.SetOwnerItem(this);
                this.Aspects.Add(this.BashingAspect);
            }
        }

        public virtual void OnActorEnterPlay()
        {
            // DamageImplementation gets the actor and parent slot first, and events it raises name
            // this item as sender. IsActorInPlay becomes true from this point.
            this.DamageImplementation.OnActorEnterPlay(this.TacticalActorBase, this.ParentItemSlot);
            this.DamageImplementation.EventSenderOverride = this;
            // Child slots enter play before this item registers its stats, so nested items are set
            // up bottom-up within this call.
            foreach (Addon.AddonSlotImpl addonSlotImpl in this.ProvidedSlots)
            {
                (addonSlotImpl as ItemSlot)?.OnActorEnterPlay();
            }
            this.RegisterStats();
            // The zero-health subscriptions are added here and removed in OnActorExitPlay. So
            // SetToDisabled and SetToEnable fire only while the item is in play.
            this.DamageImplementation.NoLongerAtZeroHealth += this.OnHealthNoLongerAtZeroHealth;
            this.DamageImplementation.ReachedZeroHealth += this.OnHealthReachedZero;
            foreach (TacticalItemAspectBase tacticalItemAspectBase in this.Aspects)
            {
                tacticalItemAspectBase.OnActorEnterPlay();
            }
        }

        /// <summary>
        /// Mirrors OnActorEnterPlay step for step. Removing the same method groups cancels the
        /// earlier subscriptions.
        /// </summary>
        public void OnActorExitPlay()
        {
            this.DamageImplementation.OnActorExitPlay();
            this.DamageImplementation.EventSenderOverride = null;
            foreach (Addon.AddonSlotImpl addonSlotImpl in this.ProvidedSlots)
            {
                (addonSlotImpl as ItemSlot)?.OnActorExitPlay();
            }
            this.UnRegisterStats();
            this.DamageImplementation.NoLongerAtZeroHealth -= this.OnHealthNoLongerAtZeroHealth;
            this.DamageImplementation.ReachedZeroHealth -= this.OnHealthReachedZero;
            foreach (TacticalItemAspectBase tacticalItemAspectBase in this.Aspects)
            {
                tacticalItemAspectBase.OnActorExitPlay();
            }
        }

        protected virtual void RegisterStats()
        {
            if (this.ShouldRegisterInActor())
            {
                // The stat name prefix is the slot name, or the def name when the slot gives null.
                // For example, a slot named Head yields Head_Health and Head_Armor.
                string str = ((this.ParentItemSlot != null) ? this.ParentItemSlot.GetSlotName() : null) ?? this.TacticalItemDef.name;
                this.GetHealth().Init(str + "_Health", this, this.TacticalActorBase.Status);
                this.GetArmor().Init(str + "_Armor", this, this.TacticalActorBase.Status);
            }
            // Body-part stat modifications go to TacticalActor, not TacticalActorBase, so this
            // step needs the owner to be a full TacticalActor.
            if (this.IsBodyPart)
            {
                this.BodyPartAspect.ApplyBasicStats();
                foreach (ItemStatModification modification in this.BodyPartAspect.BodyPartAspectDef.StatModifications)
                {
                    this.TacticalActor.Status.AddStatModification(modification.GetStatModification(this.TacticalItemDef));
                }
            }
            // Recurses into provided slots, so items mounted on this one register their stats on
            // the same actor.
            foreach (Addon.AddonSlotImpl addonSlotImpl in this.ProvidedSlots)
            {
                (addonSlotImpl as ItemSlot)?.RegisterStats();
            }
        }

        protected virtual void UnRegisterStats()
        {
            if (this.ShouldRegisterInActor())
            {
                this.TacticalActorBase.Status.RemoveStat(this.GetHealth());
                this.TacticalActorBase.Status.RemoveStat(this.GetArmor());
            }
            // Stats are registered whether or not the item is enabled. However, body-part stats
            // are removed here only while it is enabled, and a disabled body part skips this step.
            if (this.IsBodyPart && this.Enabled)
            {
                this.BodyPartAspect.UnapplyBasicStats();
                foreach (ItemStatModification modification in this.BodyPartAspect.BodyPartAspectDef.StatModifications)
                {
                    this.TacticalActor.Status.RemoveStatModification(modification.GetStatModification(this.TacticalItemDef));
                }
            }
            foreach (Addon.AddonSlotImpl addonSlotImpl in this.ProvidedSlots)
            {
                (addonSlotImpl as ItemSlot)?.UnregisterStats();
            }
        }

        public void ApplyDamage(DamageResult damageResult)
        {
            // With the god-mode console variable set, the hit is ignored completely, including
            // statistics.
            if (TacticalActor.ConsoleVar_GodMode)
            {
                return;
            }
            // Statistics are recorded before routing. A hit forwarded to the owning item is
            // therefore recorded again there, under that item's def.
            GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().GameplayStatistics.RegisterBodypartDamage(this.TacticalItemDef, damageResult);
            if (this.ParentItemSlot != null)
            {
                // Slot handler means the slot takes the hit. ParentItem means the item owning the
                // slot takes it. Any other handler, or having no slot, falls through to this
                // item's own DamageImplementation.
                if (this.ParentItemSlot.DamageHandler == DamageHandler.Slot)
                {
                    this.ParentItemSlot.ApplyDamage(damageResult);
                    return;
                }
                if (this.ParentItemSlot.DamageHandler == DamageHandler.ParentItem)
                {
                    ItemSlot parentItemSlot = this.ParentItemSlot;
                    ((parentItemSlot != null) ? parentItemSlot.OwnerItem : null)?.ApplyDamage(damageResult);
                    return;
                }
            }
            Debug.Log(string.Format("Applying damage {0} HP + {1} ARM to item \"{2}\" at \"{3}\". Previous: {4} HP, {5} ARM. Hit: {6}", new object[]
            {
                damageResult.HealthDamage,
                damageResult.ArmorDamage,
                this.TacticalItemDef.name,
                this.TacticalActorBase?.name,
                this.GetHealth().Value.EndValue,
                this.GetArmor().Value.EndValue,
                damageResult.ImpactHit.Point
            }), this.VisualRoot);
            // The log above reads health and armor before this call changes them, so it reports
            // the values prior to the hit.
            this.DamageImplementation.ApplyDamage(damageResult);
        }

        public virtual DamagebleType GetDamageableType()
        {
            // Body parts count as actor damage targets, and every other item counts as an object.
            if (!this.IsBodyPart)
            {
                return DamagebleType.Object;
            }
            return DamagebleType.Actor;
        }

        public virtual IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
        {
            // A loose item, or one in an AttachedItem slot, receives hits itself, while a Slot
            // handler hands the hit to the slot.
            if (this.ParentItemSlot == null)
            {
                return this;
            }
            if (this.ParentItemSlot.DamageHandler == DamageHandler.AttachedItem)
            {
                return this;
            }
            if (this.ParentItemSlot.DamageHandler == DamageHandler.Slot)
            {
                return this.ParentItemSlot;
            }
            TacticalItem tacticalItem = this;
            // Walks up the chain of owning items while each link's slot is a ParentItem slot. For
            // example, a scope in a ParentItem slot of a weapon held in an AttachedItem slot
            // resolves to the weapon.
            while (tacticalItem.ParentItemSlot != null && tacticalItem.ParentItemSlot.DamageHandler == DamageHandler.ParentItem)
            {
                tacticalItem = tacticalItem.ParentItemSlot.OwnerItem;
            }
            // The recursive call applies the checks above to the top item reached by the walk.
            return tacticalItem.GetDamageReceiverForHit(origin, direction);
        }

        public IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
        {
            // The sphere and bounds queries ignore their arguments and return only this item.
            return Global.Enumerate<TacticalItem>(new TacticalItem[]
            {
                this
            });
        }

        public IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
        {
            return Global.Enumerate<TacticalItem>(new TacticalItem[]
            {
                this
            });
        }

        public virtual void SetToEnable()
        {
            // Removing the disabled tag reverses the tag added by SetToDisabled's Remain and Drop
            // cases. Aspects are re-enabled only where the actor says their stats should change.
            this.OwnTags.Remove(GameUtl.GameComponent<SharedData>().SharedGameTags.DisabledTag);
            foreach (TacticalItemAspectBase tacticalItemAspectBase in this.Aspects)
            {
                if (this.TacticalActor.ShouldChangeAspectStats(tacticalItemAspectBase))
                {
                    tacticalItemAspectBase.OnSetToEnable();
                }
            }
        }

        public virtual void SetToDisabled()
        {
            TacticalActor tacticalActor = this.TacticalActor;
            // The disable event is raised only when the def defines one and the item has a
            // TacticalActor owner.
            if (this.TacticalItemDef.OnDisabledEvent && tacticalActor)
            {
                tacticalActor.TacActorEventusComponent.RaiseEvent(this.TacticalItemDef.OnDisabledEvent, false);
            }
            // Provided slots are notified before this item is tagged, dropped or destroyed, so
            // mounted items apply their BehaviorOnParentDisable first.
            foreach (ItemSlot itemSlot in this.ProvidedItemSlots())
            {
                itemSlot.OnParentDisabled();
            }
            if (this.TacticalItemDef.BreakParentOnDisable)
            {
                if (this.ParentSlot?.Owner is TacticalItem)
                {
                    TacticalItem tacticalItem = this.ParentSlot?.Owner as TacticalItem;
                    // The owning item takes health damage equal to its current health, which
                    // brings it to zero. The Enabled check stops an already-disabled parent from
                    // being hit again.
                    if (tacticalItem.Enabled)
                    {
                        tacticalItem.ApplyDamage(new DamageResult
                        {
                            ArmorDamage = 0f,
                            HealthDamage = (float)tacticalItem.GetHealth().Value,
                            Source = this
                        });
                    }
                }
            }
            GameTagDef disabledTag = GameUtl.GameComponent<SharedData>().SharedGameTags.DisabledTag;
            switch (this.TacticalItemDef.BehaviorOnDisable)
            {
                case EDisableBehavior.Remain:
                    // Remain only tags the item, and it stays attached. Drop tags it and then
                    // moves it into a fall-down container. Dissappear destroys it without tagging.
                    this.OwnTags.Merge(disabledTag, GameTagAddMode.ErrorOnExistingExclusive);
                    break;
                case EDisableBehavior.Drop:
                    this.OwnTags.Merge(disabledTag, GameTagAddMode.ErrorOnExistingExclusive);
                    this.Drop(this.TacticalActorBase.TacticalLevel.SharedData.FallDownItemContainerDef, null);
                    break;
                case EDisableBehavior.Dissappear:
                    this.Destroy();
                    break;
            }
            // The aspect loop uses the actor captured at the start, because the Drop and
            // Dissappear cases can detach the item first.
            foreach (TacticalItemAspectBase tacticalItemAspectBase in this.Aspects)
            {
                if (tacticalActor.ShouldChangeAspectStats(tacticalItemAspectBase))
                {
                    tacticalItemAspectBase.OnSetToDisabled();
                }
            }
            if (tacticalActor != null)
            {
                // The disabled item is added to the actor's ability report for this level.
                tacticalActor.TacticalLevel.TacticalAbilityReports.GetCreateAbilityReport(tacticalActor).DisabledItems.Add(this);
            }
        }

        public void OnParentDisabled()
        {
            // An item already at zero health ignores its parent's disable. Its own SetToDisabled
            // has already decided its outcome.
            if ((float)this.GetHealth() < float.Epsilon)
            {
                return;
            }
            // Unlike SetToDisabled, no event is raised, aspects are not updated and nothing is
            // reported. Remain does nothing, Drop tags and drops the item, and Dissappear destroys
            // it.
            switch (this.TacticalItemDef.BehaviorOnParentDisable)
            {
                case EDisableBehavior.Remain:
                    break;
                case EDisableBehavior.Drop:
                    this.OwnTags.Add(this.TacticalActorBase.TacticalLevel.SharedData.SharedGameTags.DisabledTag);
                    this.Drop(this.TacticalActorBase.TacticalLevel.SharedData.FallDownItemContainerDef, null);
                    return;
                case EDisableBehavior.Dissappear:
                    this.Destroy();
                    break;
                default:
                    return;
            }
        }

        public override void OnAddedToInventory(InventoryComponent inventory, object source)
        {
            base.OnAddedToInventory(inventory, source);
            // Charge changes are watched only while the item sits in an inventory, so
            // OnChargesChanged can destroy it only there. The subscription is undone on removal
            // below.
            this.CommonItemData.OnItemModified += this.OnChargesChanged;
        }

        public override void OnRemovedFromInventory(InventoryComponent inventory)
        {
            base.OnRemovedFromInventory(inventory);
            this.CommonItemData.OnItemModified -= this.OnChargesChanged;
        }

        public virtual InventoryComponent Drop(ComponentSetDef itemContainerDef, TacticalActor overrideActor = null)
        {
            // A null override falls back to the owning TacticalActor, which must then exist,
            // because its position is read below.
            TacticalActor tacticalActor = overrideActor;
            if (tacticalActor == null)
            {
                tacticalActor = this.TacticalActor;
            }
            Debug.Log(string.Format("Item {0} dropped by {1}", this, tacticalActor));
            Vector3 containerPos = tacticalActor.Pos;
            Quaternion containerRot = Quaternion.identity;
            // A visible item with a rigidbody drops where its visuals currently are. Otherwise the
            // drop point is the actor's position with no rotation.
            if (this.IsVisible && this.GetAllComponents<Rigidbody>().Any<Rigidbody>())
            {
                containerPos = this.VisualRoot.position;
                containerRot = this.VisualRoot.rotation;
            }
            // The container is found or spawned at the actor's position. Its visual root is moved
            // to the chosen drop point only after the item has been added.
            ItemContainer itemContainer = this.GetOrCreateItemContainer(itemContainerDef, tacticalActor.Pos, Quaternion.identity, tacticalActor);
            InventoryComponent inventory = itemContainer.Inventory;
            if (this.MainAddon != null)
            {
                // The body state learns of the disconnection before the item leaves its main
                // addon.
                tacticalActor.BodyState?.RegisterDisconnectedSubaddon(this);
                this.ForceDisconnectFromMainAddon();
            }
            HighlightControllerComponent highlightController = this.HighlightController;
            if (highlightController != null)
            {
                highlightController.EnableXRay(false);
            }
            InventoryComponent inventoryComponent = this.InventoryComponent;
            if (inventoryComponent != null)
            {
                // The item is removed from its current inventory before being added to the
                // container's, so it is never listed in both.
                inventoryComponent.RemoveItem(this);
            }
            inventory.AddItem(this, null);
            AddonsManager addonsManager = itemContainer.AddonsManager;
            if (((addonsManager != null) ? addonsManager.RootAddon : null) != null)
            {
                itemContainer.AddonsManager.RootAddon.VisualRoot.SetPositionAndRotation(containerPos, containerRot);
            }
            return inventory;
        }

        public override List<Addon> Destroy()
        {
            // Animator references are cleared first, before any detaching starts.
            this.SideAnimator = null;
            this.SideAnimatorOverrides = null;
            if (!this.IsDummyItem)
            {
                if (this.Actor != null)
                {
                    Debug.Log("Item " + this.TacticalItemDef.name + " destroyed on " + this.Actor.name);
                }
                else
                {
                    Debug.Log("Item " + this.TacticalItemDef.name + " destroyed with no actor attached");
                }
            }
            if (this.MainAddon != null)
            {
                // As in Drop, the item disconnects from its main addon and leaves its inventory
                // before the base destruction runs.
                this.TacticalActor?.BodyState?.RegisterDisconnectedSubaddon(this);
                this.ForceDisconnectFromMainAddon();
            }
            InventoryComponent inventoryComponent = this.InventoryComponent;
            if (inventoryComponent != null)
            {
                inventoryComponent.RemoveItem(this);
            }
            // The base call returns the addons detached during destruction. If an inventory is
            // still attached afterwards, each one is removed from it, and each is cast to
            // TacticalItem along the way.
            List<Addon> detachedAddons = base.Destroy();
            if (this.InventoryComponent)
            {
                foreach (TacticalItem item in from a in detachedAddons
                                              select (TacticalItem)a)
                {
                    this.InventoryComponent.RemoveItem(item);
                }
            }
            return detachedAddons;
        }

        public bool IsCompatibleWith(TacticalItem item)
        {
            // Requires exactly one of the two items to be consumable, plus at least one shared
            // game tag. For example, a consumable magazine and a non-consumable weapon sharing a
            // tag match, but two consumables never do.
            return (!this.IsConsumable || !item.IsConsumable) && (this.IsConsumable || item.IsConsumable) && this.GameTags.Any((GameTagDef gt) => item.GameTags.Contains(gt));
        }

        public override bool Highlight(bool highlight, bool friendly, bool ability)
        {
            // When the base highlight reports false, nothing else is highlighted.
            if (!base.Highlight(highlight, friendly, ability))
            {
                return false;
            }
            if (this.ParentItemSlot != null)
            {
                // The parent slot is always highlighted too, but its owning item only when the
                // slot links highlights. Provided slots are highlighted only when they link
                // highlights.
                this.ParentItemSlot.Highlight(highlight, friendly, ability);
                if (this.ParentItemSlot.ItemSlotDef.LinkHighlights)
                {
                    this.ParentItemSlot.OwnerItem.Highlight(highlight, friendly, ability);
                }
            }
            foreach (ItemSlot itemSlot in this.ProvidedItemSlots())
            {
                if (itemSlot.ItemSlotDef.LinkHighlights)
                {
                    itemSlot.Highlight(highlight, friendly, ability);
                }
            }
            return true;
        }

        public TacticalActorBase GetActor()
        {
            return this.TacticalActorBase;
        }

        public DamageApplicationType GetApplicationType()
        {
            // Every item reports the Actor application type, including items that are not body
            // parts.
            return DamageApplicationType.Actor;
        }

        public StatusStat GetArmor()
        {
            return this.DamageImplementation.GetArmor();
        }

        public StatusStat GetHealth()
        {
            return this.DamageImplementation.GetHealth();
        }

        public virtual IDamageReceiver GetParent()
        {
            // Only body parts report a parent receiver, namely their actor. Other items return
            // null.
            if (!this.IsBodyPart)
            {
                return null;
            }
            return this.TacticalActor;
        }

        public string GetSlotName()
        {
            // Items always report an empty slot name.
            return "";
        }

        public string GetDisplayName()
        {
            return this.TacticalItemDef.GetDisplayName().Localize(null);
        }

        public Transform GetAimPoint()
        {
            // An invisible item only logs an error and still returns the stored aim point. That
            // point is null until SetupAimPoint has run.
            if (!this.IsVisible)
            {
                Debug.LogError(string.Format("Trying to get AimPoint while {0} is not active/visible.", this), this.VisualRoot);
            }
            return this._aimPoint;
        }

        public override string ToString()
        {
            return "Item: " + this.TacticalItemDef.name;
        }

        internal bool AddAbilitiesToActor()
        {
            // A disabled item adds no abilities and returns false. Otherwise it returns true, even
            // if the def lists no abilities.
            if (!this.Enabled)
            {
                return false;
            }
            foreach (AbilityDef abilityDef in this.TacticalItemDef.Abilities)
            {
                if (abilityDef == null)
                {
                    Debug.LogError("Ability is missing on " + this.TacticalItemDef.name, this.TacticalItemDef);
                }
                else
                {
                    // Abilities are added with this item as their source, which is what
                    // RemoveAbilitiesFromActor later uses to take them all back.
                    this.TacticalActor.AddAbility(abilityDef, this);
                }
            }
            return true;
        }

        internal void RemoveAbilitiesFromActor()
        {
            this.TacticalActor.RemoveAbilitiesFromSource(this);
        }

        public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source = null)
        {
            // Only the first multiplier ability whose damage type matches counts. For example, a
            // def listing a 0.5 multiplier for a damage type returns 0.5 for it, and any type
            // without an entry returns 1.
            DamageMultiplierAbilityDef damageMultiplierAbilityDef = this.TacticalItemDef.Abilities.FirstOrDefault((AbilityDef dr) => dr is DamageMultiplierAbilityDef && ((DamageMultiplierAbilityDef)dr).DamageTypeDef == damageType) as DamageMultiplierAbilityDef;
            if (!(damageMultiplierAbilityDef == null))
            {
                return damageMultiplierAbilityDef.Multiplier;
            }
            return 1f;
        }

        /// <summary>
        /// Subscribed in OnActorEnterPlay. Health rising from zero re-enables the item.
        /// </summary>
        private void OnHealthNoLongerAtZeroHealth(IDamageReceiver receiver, float prevValue, float unclampedValue)
        {
            this.SetToEnable();
        }

        /// <summary>
        /// Subscribed in OnActorEnterPlay. Health reaching zero runs the full disable path.
        /// </summary>
        private void OnHealthReachedZero(IDamageReceiver receiver, float prevValue, float unclampedValue)
        {
            this.SetToDisabled();
        }

        private ItemContainer GetOrCreateItemContainer(ComponentSetDef itemContainerDef, Vector3 pos, Quaternion rot, TacticalActor overrideActor)
        {
            TacticalActor tacticalActor = overrideActor;
            if (tacticalActor == null)
            {
                tacticalActor = this.TacticalActor;
            }
            // First throws if the container def has no TacticalActorBaseDef component, so every
            // container def passed to Drop must include one.
            TacticalActorBaseDef actorDef = itemContainerDef.Components.OfType<TacticalActorBaseDef>().First<TacticalActorBaseDef>();
            // Unless the def asks for an individual container, an existing container of the same
            // actor def within 1e-5 of the position is reused. This lets items dropped at one spot
            // share a container.
            if (!this.IndividualContainerWhenDropped)
            {
                foreach (ItemContainer itemContainer in tacticalActor.BaseMap.GetActors<ItemContainer>(null))
                {
                    if (Utl.Equals(itemContainer.Pos, pos, 1E-05f) && itemContainer.ActorDef == actorDef)
                    {
                        return itemContainer;
                    }
                }
            }
            // A new container is spawned with an explicit transform taken from the given position
            // and rotation, and the def recorded as its source.
            ActorInstanceData actorInstanceData = actorDef.CreateInstanceData();
            actorInstanceData.OverrideTransform = true;
            actorInstanceData.Pos = pos;
            actorInstanceData.Rot = rot;
            actorInstanceData.Source = itemContainerDef;
            return ActorSpawner.SpawnActor<ItemContainer>(itemContainerDef, actorInstanceData, true);
        }

        private void OnChargesChanged()
        {
            // Non-consumables are never destroyed here. A consumable is destroyed on any
            // modification if DestroyWhenUsed is set, or else when DestroyAtZeroCharges is set and
            // charges reach exactly 0.
            if (this.IsConsumable && (this.DestroyWhenUsed || (this.DestroyAtZeroCharges && this.CommonItemData.CurrentCharges == 0)))
            {
                this.Destroy();
            }
        }

        protected void SetupAimPoint()
        {
            // A missing aim point is logged, and VisualRoot is used instead, so GetAimPoint
            // returns a transform once visuals exist.
            this._aimPoint = base.FindTransform(this.TacticalItemDef.AimPoint);
            if (this._aimPoint == null)
            {
                Debug.LogError(string.Format("Item {0} has no AimPoint!", this), this.VisualRoot);
                this._aimPoint = this.VisualRoot;
            }
        }

        protected virtual void OnAttached()
        {
            TacticalActorBase tacticalActorBase = this.TacticalActorBase;
            // Source follows the new actor, and becomes null when the item is attached to
            // something that is not a TacticalActorBase.
            this.Source = tacticalActorBase;
            if (((tacticalActorBase != null) ? tacticalActorBase.Status : null) == null)
            {
                return;
            }
            if (this.IsDummyItem)
            {
                return;
            }
            // Renderers follow whether the actor's view is revealed, so items on unrevealed actors
            // stay hidden.
            this.SetShownMode(this.TacticalActor.TacticalActorView.IsRevealed);
            // The item enters play only if its actor is already in play and the item is not yet.
            if (!this.IsActorInPlay && tacticalActorBase.InPlay)
            {
                this.OnActorEnterPlay();
            }
        }

        protected virtual void OnDetaching()
        {
            this.Source = null;
            if (((this.TacticalActorBase != null) ? this.TacticalActorBase.Status : null) == null)
            {
                return;
            }
            if (this.IsDummyItem)
            {
                return;
            }
            // Renderers are switched back on when detaching, undoing any hiding applied on attach.
            this.SetShownMode(true);
            if (this.IsActorInPlay)
            {
                this.OnActorExitPlay();
            }
        }

        private void SetShownMode(bool shown)
        {
            foreach (Renderer renderer in this.GetAllComponents<Renderer>())
            {
                renderer.enabled = shown;
            }
        }

        protected override void OnVisualsChanged()
        {
            base.OnVisualsChanged();
            if (this.VisualRoot == null)
            {
                return;
            }
            // Each collider on the Characters layer gets a DamageProxy pointing at this item, so
            // hits on it reach this item. A collider that already proxies to this item is skipped.
            foreach (Collider collider in this.GetAllComponents<Collider>())
            {
                GameObject colliderObject = collider.gameObject;
                if (colliderObject.layer == UnityLayers.Characters.Index)
                {
                    DamageProxy existingProxy = collider.GetComponent<DamageProxy>();
                    if (existingProxy != null)
                    {
                        if (existingProxy.IsProxyTo(this))
                        {
                            continue;
                        }
                        // A proxy for some other agent is logged as an error, and a proxy for this
                        // item is then added to the same collider as well.
                        Debug.LogError(string.Format("Two proxies on on the same collider: {0} at {1}", this, existingProxy.name), existingProxy);
                    }
                    DamageProxy damageProxy = colliderObject.AddComponent<DamageProxy>();
                    damageProxy.SetAgent(this);
                }
            }
            // The aim point and idle pose depend on the new visuals, so they are set up again
            // after every visual change.
            this.SetupAimPoint();
            this.ApplyIdleAnim();
        }

        private void ApplyIdleAnim()
        {
            // Nothing happens unless the overrides and the def's default idle clip both exist.
            if (this.SideAnimatorOverrides == null || this.TacticalItemDef.TacticalItemAnimations == null || this.TacticalItemDef.TacticalItemAnimations.DefaultIdleClip == null)
            {
                return;
            }
            // The default idle clip is overridden with the def's IdlePose, and then the overrides
            // are applied.
            this.SideAnimatorOverrides[this.TacticalItemDef.TacticalItemAnimations.DefaultIdleClip] = this.TacticalItemDef.TacticalItemAnimations.IdlePose;
            this.SideAnimatorOverrides.ApplyOverrides();
        }

        public ICommonItem GetSingleItem()
        {
            // A tactical item is its own single item.
            return this;
        }

        /// <summary>
        /// A new item of the same def whose charge data is copied, not shared.
        /// </summary>
        public ICommonItem Clone()
        {
            TacticalItem clone = (TacticalItem)this.Create(this.ItemDef);
            // The CommonItemData that Init created for the clone is replaced by a copy bound to
            // the clone.
            clone._commonItemData = this.CommonItemData.Clone(clone);
            return clone;
        }

        public void ReloadForFree()
        {
            int chargesMax = this.TacticalItemDef.ChargesMax;
            // Items with unlimited charges need no reload.
            if (chargesMax <= 0)
            {
                return;
            }
            // Without an ammo holder or compatible ammunition, charges are simply set to their
            // maximum.
            if (this.CommonItemData.Ammo == null || this.TacticalItemDef == null || !Enumerable.Any<TacticalItemDef>(this.TacticalItemDef.CompatibleAmmunition))
            {
                this.CommonItemData.SetChargesToMax();
                return;
            }
            // Only the first compatible ammunition def is used.
            TacticalItemDef tacticalItemDef = this.TacticalItemDef.CompatibleAmmunition[0];
            // Integer division counts whole magazines that fit. For example, with max 30, current
            // 8 and magazine size 10, (30 − 8) / 10 = 2 magazines, and the remaining 2 charges are
            // left empty.
            int magazineCount = (this.TacticalItemDef.ChargesMax - this.CommonItemData.Ammo.CurrentCharges) / tacticalItemDef.ChargesMax;
            for (int i = 0; i < magazineCount; i++)
            {
                // Each magazine is a new item instantiated from the repository and loaded into the
                // ammo holder.
                TacticalItem magazine = this.Repo.Instantiate<TacticalItem>(tacticalItemDef, null, default(Vector3?), default(Quaternion?), false);
                this.CommonItemData.Ammo.LoadMagazine(magazine);
            }
        }

        private Transform _aimPoint;

        protected StatusStat _charges = new StatusStat();

        public List<TacticalItem> LoadedMagazines = new List<TacticalItem>();

        /// <summary>
        /// Created with the item, so it exists before Init runs. It holds the health and armor
        /// stats and raises the zero-health events.
        /// </summary>
        public DamageReceiverImplementation DamageImplementation = new DamageReceiverImplementation();

        /// <summary>
        /// Backing store for CommonItemData. Init creates it and Clone replaces it.
        /// </summary>
        [SerializeMember]
        private CommonItemData _commonItemData;
    }
}
