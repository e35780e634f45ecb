/*
 * An actor that holds items, such as a dropped pile, and keeps its visuals and lifetime in step
 * with its inventory. Inventory events drive everything: with UseItemModels only the first item is
 * attached as the visible model and aligned on its pivot, later items are detached, and removing
 * the shown item promotes the next one. An emptied container can destroy itself, and one that
 * loses its supporting structure is destroyed when no floor collider lies just around it. For
 * mission results, the instance data copies the inventory items into an ItemContainerResult.
 */
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class ItemContainerInstanceData : TacActorBaseInstanceData, IUnitResultHolder
    {
        public IUnitResultData GenerateUnitResultData()
        {
            ItemContainerResult itemContainerResult = new ItemContainerResult();
            // A null InventoryItems list yields a result with an empty list.
            if (InventoryItems != null)
            {
                itemContainerResult.InventoryItems.AddRange(InventoryItems);
            }
            return itemContainerResult;
        }
    }

    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class ItemContainerResult : IUnitResultData
    {
        public List<ItemData> InventoryItems = new List<ItemData>();
    }

    [SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
    public class ItemContainer : TacticalActorBase, IUnitResultHolder
    {
        /// <summary>
        /// Null means the definition value has not been read yet; the setter overrides the
        /// definition for this instance.
        /// </summary>
        private bool? _destroyWhenEmpty;

        public ItemContainerDef ItemContainerDef => (ItemContainerDef)(object)base.BaseDef;

        public UIItemContainerLabel UIItemContainerLabel => (UIItemContainerLabel)(object)TacticalActorViewBase.UIActorElement;

        public bool DestroyWhenEmpty
        {
            get
            {
                if (!_destroyWhenEmpty.HasValue)
                {
                    _destroyWhenEmpty = ItemContainerDef.DestroyWhenEmpty;
                }
                return _destroyWhenEmpty.Value;
            }
            set
            {
                _destroyWhenEmpty = value;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // The handlers are added after base.Initialize and removed in Done.
            base.Inventory.OnItemAddedToInventoryEvent += new Common.Entities.Items.InventoryComponent.ItemAddedToInventoryHandler(OnItemAddedToContainer);
            base.Inventory.OnItemRemovedFromInventoryEvent += new Common.Entities.Items.InventoryComponent.ItemRemovedFromInventoryHandler(OnItemRemovedFromContainer);
        }

        public override void Done()
        {
            base.Done();
            // Removal happens after base.Done, so any inventory events raised during base.Done
            // would still reach these handlers.
            base.Inventory.OnItemAddedToInventoryEvent -= new Common.Entities.Items.InventoryComponent.ItemAddedToInventoryHandler(OnItemAddedToContainer);
            base.Inventory.OnItemRemovedFromInventoryEvent -= new Common.Entities.Items.InventoryComponent.ItemRemovedFromInventoryHandler(OnItemRemovedFromContainer);
        }

        private void OnItemAddedToContainer(Item item)
        {
            // A count of 1 means this is the first item, so it alone becomes the visible model;
            // later items, or every item when UseItemModels is off, are detached if attached.
            if (ItemContainerDef.UseItemModels && base.Inventory.Items.Count == 1)
            {
                base.AddonsManager.TryAttachAddon(item);
                if (item.SideAnimator != null)
                {
                    item.SideAnimator.keepAnimatorControllerStateOnDisable = false;
                    item.SideAnimator.enabled = false;
                }
                // Pivot alignment is skipped in ragdoll mode.
                if (AddonsManager.CollidersRagdollMode != CollidersRagdollActivationMode.Ragdoll)
                {
                    Transform pivot = item.FindTransform(ItemContainerDef.ItemPivot);
                    if (pivot == null)
                    {
                        UnityEngine.Debug.LogError((object)string.Format("The model of the '{0}' doesn't have a pivot point '{1}'", item, ItemContainerDef.ItemPivot), (UnityEngine.Object)this);
                    }
                    if (pivot != null)
                    {
                        // The visual root is shifted back by the pivot's local position rotated by
                        // the pivot's local rotation, then turned by that same rotation.
                        item.VisualRoot.transform.localPosition -= pivot.localRotation * pivot.localPosition;
                        item.VisualRoot.transform.localRotation *= pivot.localRotation;
                    }
                }
            }
            else if (item.IsAttachedToManager)
            {
                item.Detach();
            }
            UIItemContainerLabel?.UpdateText();
        }

        private void OnItemRemovedFromContainer(Item item)
        {
            if (ItemContainerDef.UseItemModels && item.IsAttachedToManager)
            {
                item.Detach();
            }
            // If the visible item was removed and others remain, the item now at index 0 takes its
            // place, e.g. removing the shown item of two leaves the other one displayed.
            if (ItemContainerDef.UseItemModels && base.Inventory.Items.Count > 0 && base.AddonsManager.RootAddon == null)
            {
                base.AddonsManager.TryAttachAddon(base.Inventory.Items[0]);
            }
            // The container destroys itself only when it is empty and DestroyWhenEmpty is true for
            // this instance.
            if (base.Inventory.Items.Count == 0 && DestroyWhenEmpty)
            {
                ActorSpawner.DestroyActor(this);
            }
            UIItemContainerLabel?.UpdateText();
        }

        public IUnitResultData GenerateUnitResultData()
        {
            // Casts the serialization data to IUnitResultHolder and delegates to it.
            return ((IUnitResultHolder)SerializationData).GenerateUnitResultData();
        }

        private void CheckSupportAndKill()
        {
            // Actors that have FallNoSupportAbility are skipped here.
            if (GetAbility<FallNoSupportAbility>() != null)
            {
                return;
            }
            if (Boxify.GetBoundsOfColliders(GetComponentsInChildren<Collider>(), out Bounds bounds))
            {
                // Bounds.Expand grows the size, so the extents grow by half these amounts; a 1×1×1
                // box becomes 1.3×1.6×1.3 and reaches 0.3 below its bottom face.
                bounds.Expand(new Vector3(0.3f, 0.6f, 0.3f));
                // With no floor-layer collider overlapping the enlarged box, the container is
                // destroyed.
                if (!Physics.CheckBox(bounds.center, bounds.extents, Quaternion.identity, (int)UnityLayers.FloorAllMask))
                {
                    ActorSpawner.DestroyActor(this);
                }
            }
            else
            {
                // Only a warning is logged; the container is kept when its collider bounds cannot
                // be computed.
                UnityEngine.Debug.LogWarning((object)"ItemContainer: checkinig for support container with invalid colliders.");
            }
        }

        public override void OnSupportStructChanged()
        {
            base.OnSupportStructChanged();
            // The support check runs after the base handling on every change to the support
            // structure.
            CheckSupportAndKill();
        }
    }
}
