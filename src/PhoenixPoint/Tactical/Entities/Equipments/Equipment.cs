/*
 * Tactical item an actor can carry, activate and select. Adding it to the inventory component
 * activates it, granting its abilities and enabling the side animator, and removing it reverses
 * both. Selecting adds the actor's item-tag stat modifications that match this item's type or
 * class tag, and deselecting removes them. Each of these changes recomputes model visibility from
 * the def's VisibilityType, attaching the item to the actor's root addon or detaching it. Equality
 * is by instance identity, and AP cost is derived from a percentage in the def.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Equipments
{
    public class Equipment : TacticalItem
    {
        public EquipmentDef EquipmentDef
        {
            get
            {
                return this.Def<EquipmentDef>();
            }
        }

        public EquipmentComponent EquipmentComponent
        {
            get
            {
                return this.InventoryComponent as EquipmentComponent;
            }
        }

        /// <summary>
        /// Turns the def's percentage into a fraction; APToUsePerc 25 gives 0.25.
        /// </summary>
        public float FractApToUse
        {
            get
            {
                return EquipmentDef.APToUsePerc / 100f;
            }
        }

        /// <summary>
        /// The actor turns the fraction into points through CalcActionPointCost, so this needs a
        /// TacticalActor.
        /// </summary>
        public float ApToUse
        {
            get
            {
                return base.TacticalActor.CalcActionPointCost(this.FractApToUse);
            }
        }

        public bool IsUsable
        {
            get
            {
                // Usable only while enabled and while the actor has at least HandsToUse usable
                // hands.
                return Enabled && HasEnoughHandsToUse();
            }
        }

        public bool IsActive { get; private set; }

        public bool IsSelected
        {
            get
            {
                EquipmentComponent equipmentComponent = EquipmentComponent;
                // With no EquipmentComponent the comparison is against null and gives false.
                return ((equipmentComponent != null) ? equipmentComponent.SelectedEquipment : null) == this;
            }
        }

        public virtual float AreaRadius
        {
            get
            {
                return 0f;
            }
        }

        public virtual float MaximumRange
        {
            get
            {
                return 0f;
            }
        }

        public AddonSlot HolsterSlot
        {
            get
            {
                return GetRootAddon().FindAddonSlot(EquipmentDef.HolsterSlotDef);
            }
        }

        public virtual Transform AimTransform
        {
            get
            {
                return FindTransform(EquipmentDef.AimTransform);
            }
        }

        public virtual bool DisableAimIKForMeleeRange
        {
            get
            {
                return EquipmentDef.DisableAimIKForMeleeRange;
            }
        }

        /// <summary>
        /// Returns null when the item has no tag of this type; if both tags are null, SetSelected
        /// matches only modifications whose ItemTag is null.
        /// </summary>
        public ItemClassificationTagDef ItemClassTag
        {
            get
            {
                return GameTags.FirstOrDefault<ItemClassificationTagDef>();
            }
        }

        public ItemTypeTagDef ItemTypeTag
        {
            get
            {
                return GameTags.FirstOrDefault<ItemTypeTagDef>();
            }
        }

        public bool IsMainEquipment
        {
            get
            {
                // Two-handed items that are not mounted to the body count as main equipment.
                return !this.IsMountedToBody && this.HandsToUse == 2;
            }
        }

        public bool HasEnoughHandsToUse()
        {
            return base.TacticalActor.GetUsableHands() >= this.HandsToUse;
        }

        /// <summary>
        /// Joins the tag's name and the stat with an underscore; a tag named ExampleTag and
        /// Accuracy give "ExampleTag_Accuracy".
        /// </summary>
        public static string GenerateEquipmentStatName(GameTagDef tag, StatModificationTarget targetStat)
        {
            return tag.name + "_" + targetStat.ToString();
        }

        /// <summary>
        /// SetActive runs first so that a VisibleWhenActive model already sees IsActive as true
        /// when visibility is updated.
        /// </summary>
        internal void OnAddedToEquipmentComponent(InventoryComponent equipmentComponent)
        {
            this.SetActive(true);
            this.UpdateModelVisibility();
            if (this.SideAnimator)
            {
                this.SideAnimator.keepAnimatorControllerStateOnDisable = AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled;
                this.SideAnimator.enabled = (this.SideAnimator != null);
            }
        }

        /// <summary>
        /// Deactivates before updating visibility, so a VisibleWhenActive model is detached.
        /// </summary>
        internal void OnRemovedFromEquipmentComponent(InventoryComponent equipmentComponent)
        {
            this.SetActive(false);
            this.UpdateModelVisibility();
            if (this.SideAnimator)
            {
                this.SideAnimator.keepAnimatorControllerStateOnDisable = false;
                this.SideAnimator.enabled = false;
            }
        }

        /// <summary>
        /// Visibility is taken from IsSelected, which reads the component's SelectedEquipment and
        /// not this argument, so the component should already hold the new selection when this is
        /// called.
        /// </summary>
        public void SetSelected(bool selected)
        {
            this.UpdateModelVisibility();
            if (selected)
            {
                using (IEnumerator<EquipmentItemTagStatModification> enumerator = (from m in this.TacticalActor.ItemTagModifications
                                                                                   where m.ItemTag == this.ItemTypeTag || m.ItemTag == this.ItemClassTag
                                                                                   select m).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        EquipmentItemTagStatModification equipmentItemTagStatModification = enumerator.Current;
                        this.TacticalActor.Status.AddStatModification(equipmentItemTagStatModification.GetStatModification(null));
                    }
                    // Returning here keeps the selected path from falling into the removal loop
                    // below.
                    return;
                }
            }
            foreach (EquipmentItemTagStatModification equipmentItemTagStatModification in from m in this.TacticalActor.ItemTagModifications
                                                                                            where m.ItemTag == this.ItemTypeTag || m.ItemTag == this.ItemClassTag
                                                                                            select m)
            {
                this.TacticalActor.Status.RemoveStatModification(equipmentItemTagStatModification.GetStatModification(null));
            }
        }

        public bool ShouldUseAimIK(Vector3 gridPos, Vector3 targetGridPos)
        {
            // With UseAimIK on and the melee flag set, a target 1.0 away gives false and one at
            // 1.5 or more gives true; with UseAimIK off the result is false at any distance.
            return this.EquipmentDef.UseAimIK && (!this.DisableAimIKForMeleeRange || (targetGridPos - gridPos).magnitude >= 1.5f);
        }

        /// <summary>
        /// Attaches to the actor's root addon when the model should show but is not attached,
        /// detaches in the opposite case, and otherwise does nothing; a failed attach is logged and
        /// leaves the item unattached.
        /// </summary>
        public void UpdateModelVisibility()
        {
            if (this.ShouldModelBeVisible() && !this.IsAttachedToManager)
            {
                if (!this.TryAttachTo(this.TacticalActor.AddonsManager.RootAddon))
                {
                    Debug.LogError(string.Format("Could not attach {0} to {1} with root {2}", this, this.TacticalActor.name, this.TacticalActor.AddonsManager.RootAddon), this.TacticalActor);
                    return;
                }
            }
            else if (!this.ShouldModelBeVisible() && this.IsAttachedToManager)
            {
                this.Detach();
            }
        }

        public virtual void UpdateValuesFromIK()
        {
        }

        /// <summary>
        /// Equality is reference identity, and GetHashCode below uses the runtime identity hash so
        /// hashed collections stay consistent with it.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>
        /// IsActive is set before abilities change, so any code reacting to the ability change
        /// already sees the new state.
        /// </summary>
        private void SetActive(bool active)
        {
            this.IsActive = active;
            if (active)
            {
                this.AddAbilitiesToActor();
                return;
            }
            this.RemoveAbilitiesFromActor();
        }

        private bool ShouldModelBeVisible()
        {
            switch (this.EquipmentDef.VisibilityType)
            {
                case ModelVisibilityType.VisibleWhenActive:
                    return this.IsActive;
                case ModelVisibilityType.VisibleWhenSelected:
                    return this.IsSelected;
                case ModelVisibilityType.VisibleAlways:
                    return true;
                case ModelVisibilityType.NotVisible:
                    return false;
                default:
                    // Any VisibilityType outside the four handled values throws instead of
                    // choosing a visibility.
                    throw new ArgumentException(string.Format("Invalid ModelVisibilityType: {0}", this.EquipmentDef.VisibilityType));
            }
        }

        /// <summary>
        /// Compares the ammo's def against each def in CompatibleAmmunition; an empty list makes
        /// every ammo incompatible.
        /// </summary>
        public bool IsCompatibleAmmo(TacticalItem ammo)
        {
            foreach (TacticalItemDef tacticalItemDef in this.EquipmentDef.CompatibleAmmunition)
            {
                if (tacticalItemDef == ammo.TacticalItemDef)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<ClassTagDef> GetClassTags()
        {
            return this.OwnTags.FindTagsOfType<ClassTagDef>();
        }
    }
}
