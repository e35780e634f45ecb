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
    // Token: 0x02000418 RID: 1048
    public class Equipment : TacticalItem
    {
        // Token: 0x170005B1 RID: 1457
        // (get) Token: 0x0600183A RID: 6202 RVA: 0x0001CBAA File Offset: 0x0001ADAA
        public EquipmentDef EquipmentDef
        {
            get
            {
                return this.Def<EquipmentDef>();
            }
        }

        // Token: 0x170005B2 RID: 1458
        // (get) Token: 0x0600183B RID: 6203 RVA: 0x0001CBB2 File Offset: 0x0001ADB2
        public EquipmentComponent EquipmentComponent
        {
            get
            {
                return this.InventoryComponent as EquipmentComponent;
            }
        }

        // Token: 0x170005B3 RID: 1459
        // (get) Token: 0x0600183C RID: 6204 RVA: 0x0001CBBF File Offset: 0x0001ADBF
        public float FractApToUse
        {
            get
            {
                // APToUsePerc is a percentage. Example: 50 becomes 0.5 before the actor turns it
                // into a point cost.
                return EquipmentDef.APToUsePerc / 100f;
            }
        }

        // Token: 0x170005B4 RID: 1460
        // (get) Token: 0x0600183D RID: 6205 RVA: 0x0001CBD2 File Offset: 0x0001ADD2
        public float ApToUse
        {
            get
            {
                return base.TacticalActor.CalcActionPointCost(this.FractApToUse);
            }
        }

        // Token: 0x170005B5 RID: 1461
        // (get) Token: 0x0600183E RID: 6206 RVA: 0x0001CBED File Offset: 0x0001ADED
        public bool IsUsable
        {
            get
            {
                return Enabled && HasEnoughHandsToUse();
            }
        }

        // Token: 0x170005B6 RID: 1462
        // (get) Token: 0x0600183F RID: 6207 RVA: 0x0001CBFF File Offset: 0x0001ADFF
        // (set) Token: 0x06001840 RID: 6208 RVA: 0x0001CC07 File Offset: 0x0001AE07
        public bool IsActive { get; private set; }

        // Token: 0x170005B7 RID: 1463
        // (get) Token: 0x06001841 RID: 6209 RVA: 0x0001CC10 File Offset: 0x0001AE10
        public bool IsSelected
        {
            get
            {
                EquipmentComponent equipmentComponent = EquipmentComponent;
                // False when the inventory is not an EquipmentComponent.
                return ((equipmentComponent != null) ? equipmentComponent.SelectedEquipment : null) == this;
            }
        }

        // Token: 0x170005B8 RID: 1464
        // (get) Token: 0x06001842 RID: 6210 RVA: 0x00007167 File Offset: 0x00005367
        public virtual float AreaRadius
        {
            get
            {
                return 0f;
            }
        }

        // Token: 0x170005B9 RID: 1465
        // (get) Token: 0x06001843 RID: 6211 RVA: 0x00007167 File Offset: 0x00005367
        public virtual float MaximumRange
        {
            get
            {
                return 0f;
            }
        }

        // Token: 0x170005BA RID: 1466
        // (get) Token: 0x06001844 RID: 6212 RVA: 0x0001CC24 File Offset: 0x0001AE24
        public AddonSlot HolsterSlot
        {
            get
            {
                return GetRootAddon().FindAddonSlot(EquipmentDef.HolsterSlotDef);
            }
        }

        // Token: 0x170005BB RID: 1467
        // (get) Token: 0x06001845 RID: 6213 RVA: 0x0001CC36 File Offset: 0x0001AE36
        public virtual Transform AimTransform
        {
            get
            {
                return FindTransform(EquipmentDef.AimTransform);
            }
        }

        // Token: 0x170005BC RID: 1468
        // (get) Token: 0x06001846 RID: 6214 RVA: 0x0001CC45 File Offset: 0x0001AE45
        public virtual bool DisableAimIKForMeleeRange
        {
            get
            {
                return EquipmentDef.DisableAimIKForMeleeRange;
            }
        }

        // Token: 0x170005BD RID: 1469
        // (get) Token: 0x06001847 RID: 6215 RVA: 0x0001CC52 File Offset: 0x0001AE52
        public ItemClassificationTagDef ItemClassTag
        {
            get
            {
                // Takes the first tag of each type; an item with several class or type tags is
                // matched only on the first.
                return GameTags.FirstOrDefault<ItemClassificationTagDef>();
            }
        }

        // Token: 0x170005BE RID: 1470
        // (get) Token: 0x06001848 RID: 6216 RVA: 0x0001CC5A File Offset: 0x0001AE5A
        public ItemTypeTagDef ItemTypeTag
        {
            get
            {
                return GameTags.FirstOrDefault<ItemTypeTagDef>();
            }
        }

        // Token: 0x170005BF RID: 1471
        // (get) Token: 0x06001849 RID: 6217 RVA: 0x0001CC67 File Offset: 0x0001AE67
        public bool IsMainEquipment
        {
            get
            {
                // Main equipment is two-handed and not mounted on the body.
                return !this.IsMountedToBody && this.HandsToUse == 2;
            }
        }

        // Token: 0x0600184A RID: 6218 RVA: 0x0001CC7D File Offset: 0x0001AE7D
        public bool HasEnoughHandsToUse()
        {
            return base.TacticalActor.GetUsableHands() >= this.HandsToUse;
        }

        // Token: 0x0600184B RID: 6219 RVA: 0x0001CC95 File Offset: 0x0001AE95
        public static string GenerateEquipmentStatName(GameTagDef tag, StatModificationTarget targetStat)
        {
            // Example: a tag named "Pistol" with Accuracy gives "Pistol_Accuracy".
            return tag.name + "_" + targetStat.ToString();
        }

        // Token: 0x0600184C RID: 6220 RVA: 0x0001CCB3 File Offset: 0x0001AEB3
        internal void OnAddedToEquipmentComponent(InventoryComponent equipmentComponent)
        {
            // Activation comes before the visibility update because VisibleWhenActive reads
            // IsActive.
            this.SetActive(true);
            this.UpdateModelVisibility();
            if (this.SideAnimator)
            {
                this.SideAnimator.keepAnimatorControllerStateOnDisable = AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled;
                this.SideAnimator.enabled = (this.SideAnimator != null);
            }
        }

        // Token: 0x0600184D RID: 6221 RVA: 0x0001CCEF File Offset: 0x0001AEEF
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

        // Token: 0x0600184E RID: 6222 RVA: 0x0008E668 File Offset: 0x0008C868
        public void SetSelected(bool selected)
        {
            // Visibility is updated first. Selection then adds, and deselection removes, the
            // actor's modifications whose tag matches this item's type or class tag; both paths
            // must pick the same set.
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

        // Token: 0x0600184F RID: 6223 RVA: 0x0001CD2B File Offset: 0x0001AF2B
        public bool ShouldUseAimIK(Vector3 gridPos, Vector3 targetGridPos)
        {
            // Aim IK applies when the def enables it, except at melee range (grid distance under
            // 1.5) when DisableAimIKForMeleeRange is set.
            return this.EquipmentDef.UseAimIK && (!this.DisableAimIKForMeleeRange || (targetGridPos - gridPos).magnitude >= 1.5f);
        }

        // Token: 0x06001850 RID: 6224 RVA: 0x0008E748 File Offset: 0x0008C948
        public void UpdateModelVisibility()
        {
            // Attaches to the actor's root addon when the model should be shown and detaches when
            // it should not; a failed attach is logged and nothing else changes.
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

        // Token: 0x06001851 RID: 6225 RVA: 0x00003BFF File Offset: 0x00001DFF
        public virtual void UpdateValuesFromIK()
        {
        }

        // Token: 0x06001852 RID: 6226 RVA: 0x0001CD5E File Offset: 0x0001AF5E
        public override bool Equals(object obj)
        {
            // Equality is by reference, with a matching identity hash, so two copies of the same
            // def stay distinct in sets and lookups.
            return ReferenceEquals(this, obj);
        }

        // Token: 0x06001853 RID: 6227 RVA: 0x0001CD67 File Offset: 0x0001AF67
        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        // Token: 0x06001854 RID: 6228 RVA: 0x0001CD6F File Offset: 0x0001AF6F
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

        // Token: 0x06001856 RID: 6230 RVA: 0x0008E80C File Offset: 0x0008CA0C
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
                    // Any VisibilityType outside the four handled values throws.
                    throw new ArgumentException(string.Format("Invalid ModelVisibilityType: {0}", this.EquipmentDef.VisibilityType));
            }
        }

        // Token: 0x06001857 RID: 6231 RVA: 0x0008E860 File Offset: 0x0008CA60
        public bool IsCompatibleAmmo(TacticalItem ammo)
        {
            foreach (TacticalItemDef tacticalItemDef in this.EquipmentDef.CompatibleAmmunition)
            {
                // Compatibility is by def reference: ammo whose def is not in CompatibleAmmunition
                // is refused.
                if (tacticalItemDef == ammo.TacticalItemDef)
                {
                    return true;
                }
            }
            return false;
        }

        // Token: 0x06001858 RID: 6232 RVA: 0x0001CD99 File Offset: 0x0001AF99
        public IEnumerable<ClassTagDef> GetClassTags()
        {
            return this.OwnTags.FindTagsOfType<ClassTagDef>();
        }
    }
}
