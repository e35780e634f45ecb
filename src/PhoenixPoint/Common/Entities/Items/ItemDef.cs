/*
 * Describes an item's gameplay stats, UI link and manufacturing economy, and supplies the hooks
 * that ItemManufacturing calls to check, price, time and complete production. Manufacture and
 * scrap prices are built from the Manufacture* fields on first access and then cached for the life
 * of the object. CombinedWeight and GetCorrectedArmor walk the sub-addon tree recursively,
 * considering only sub-addons that are themselves ItemDefs. CanManufacture runs its checks in a
 * fixed order and reports the first one that fails; subclasses such as VehicleItemDef replace
 * these checks, the manufacture points cost and what completion produces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Base.Core;
using Base.Defs;
using Base.Serialization;
using System.Linq;
using Base;
using Base.UI;
using PhoenixPoint.Common.UI;
using Base.Utils.Maths;
using PhoenixPoint.Geoscape.Entities.Research;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.Events;
using Base.Eventus;
using Base.Entities.Effects;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Requirement;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Common.Core;
using Base.Assets;

namespace PhoenixPoint.Common.Entities.Items
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "ItemDef", menuName = "Defs/Entities/Item")]
    public class ItemDef : AddonDef, IManufacturable, IPhoenixpediaEntrySource
    {
        [Header("Item gameplay")]
        [FormerlySerializedAs("Durability")]
        public float HitPoints = 1.0f;
        public float Armor = 0.0f;
        public int Weight = 0;
        [FormerlySerializedAs("ChargeLimit")]
        [Tooltip("0 means unlimited")]
        public int ChargesMax = 0;
        [Tooltip("Compatible ammo types for this equipment")]
        public TacticalItemDef[] CompatibleAmmunition;
        [Tooltip("if true two items with less than half charges will combine in a single item with summed charges")]
        public bool CombineWhenStacking;
        public bool DestroyAtZeroCharges;
        public AbilityDef[] Abilities;
        [Tooltip("storage is limited in the bases")]
        public int StorageUsed = 1;
        public int HandsToUse = 1;
        public int CrateSpawnWeight = 1;

        [Header("Item UI")]
        public ViewElementDef ViewElementDef;

        [Header("Economy")]
        public float ManufactureTech;
        public float ManufactureMaterials;
        public float ManufacturePointsCost;
        public float ManufactureMutagen;
        public SimpleRequirementDef UnlockRequirements;

        [NonSerialized]
        private ResourcePack _manufacturePrice;

        [NonSerialized]
        private ResourcePack _scrapPrice;

        /// <summary>
        /// Built once from Tech, Materials and Mutagen. Later edits to the Manufacture* fields are
        /// not reflected after the first read, because the cached pack is returned.
        /// </summary>
        public ResourcePack ManufacturePrice => 
            this._manufacturePrice ?? (this._manufacturePrice = new ResourcePack((ICollection<ResourceUnit>) new ResourceUnit[3]
                                                                                      {
                                                                                          new ResourceUnit(ResourceType.Tech, ManufactureTech),
                                                                                          new ResourceUnit(ResourceType.Materials, ManufactureMaterials),
                                                                                          new ResourceUnit(ResourceType.Mutagen, ManufactureMutagen)
                                                                                      }));

        /// <summary>
        /// Refund is half of the Tech and Materials cost, rounded down, and carries no Mutagen. For
        /// example, Tech 25 and Materials 40 give 12 and 20. The result is cached like
        /// ManufacturePrice.
        /// </summary>
        public ResourcePack ScrapPrice => 
            this._scrapPrice ?? (this._scrapPrice = new ResourcePack((ICollection<ResourceUnit>) new ResourceUnit[2]
                                                                                      {
                                                                                          new ResourceUnit(ResourceType.Tech, Mathf.Floor(this.ManufactureTech / 2f)),
                                                                                          new ResourceUnit(ResourceType.Materials, Mathf.Floor(this.ManufactureMaterials / 2f))
                                                                                      }));

        /// <summary>
        /// Adds this item's Weight to the combined weight of every ItemDef sub-addon, to any depth.
        /// For example, weight 2 with a sub-addon of weight 3 that holds one of weight 1 gives 6.
        /// </summary>
        public int CombinedWeight()
        {
            int weight = Weight;
            foreach (var bind in SubAddons)
            {
                // Sub-addons that are not ItemDefs add nothing to the total.
                var itemDef = bind.SubAddon as ItemDef;
                if (itemDef != null)
                {
                    weight += itemDef.CombinedWeight();
                }
            }

            return weight;
        }

        /// <summary>
        /// A positive own Armor wins. Otherwise it returns the first positive corrected armor of an
        /// ItemDef sub-addon that shares a RequiredSlot with this item, searching recursively, and
        /// 0 if none is found.
        /// </summary>
        public float GetCorrectedArmor()
        {
            float ownArmor = Armor;
            if (ownArmor > 0.0)
                return ownArmor;
            foreach (AddonDef.SubaddonBind subAddon in SubAddons)
            {
                if (subAddon.SubAddon is ItemDef itemDef)
                {
                    foreach (AddonDef.RequiredSlotBind ownSlotBind in RequiredSlotBinds)
                    {
                        foreach (AddonDef.RequiredSlotBind subAddonSlotBind in itemDef.RequiredSlotBinds)
                        {
                            // The comparison goes through UnityEngine.Object, so Unity's equality
                            // operator is used rather than plain reference equality.
                            if ((UnityEngine.Object)ownSlotBind.RequiredSlot == (UnityEngine.Object)subAddonSlotBind.RequiredSlot)
                            {
                                float subAddonArmor = itemDef.GetCorrectedArmor();
                                if (subAddonArmor > 0.0)
                                    return subAddonArmor;
                            }
                        }
                    }
                }
            }
            return 0.0f;
        }

        public LocalizedTextBind GetDisplayName()
        {
            // Prefers DisplayName2 when it has a non-empty LocalizationKey and falls back to
            // DisplayName1 otherwise.
            LocalizedTextBind displayName2 = ViewElementDef.DisplayName2;
            return !string.IsNullOrEmpty(displayName2 != null ? displayName2.LocalizationKey : null) ? displayName2 : ViewElementDef.DisplayName1;
        }

        public override void ValidateObject()
        {
            base.ValidateObject();
            // Logs an error for each null entry, so a broken ammo reference shows up during
            // validation rather than later in play.
            foreach (TacticalItemDef tacticalItemDef in CompatibleAmmunition)
            {
                if ((UnityEngine.Object)tacticalItemDef == (UnityEngine.Object)null)
                    Debug.LogError(string.Format("Equipment {0} has NULL as CompatibleAmmunition", (object)this), (UnityEngine.Object)this);
            }
        }

        public float CostInManufacturePoints => ManufacturePointsCost;

        [HideInInspector]
        public virtual ItemDef RelatedItemDef => this;

        /// <summary>
        /// Only the base ManufacturePointsCost is checked here. ItemManufacturing decides whether
        /// an item is instant by calling GetCostInManufacturePoints with the faction.
        /// </summary>
        public virtual bool IsInstant => CostInManufacturePoints == 0.0;

        /// <summary>
        /// Checks run in order: free storage, wallet, manufacturable tag, and the faction's
        /// unlocked list. The first failure is returned.
        /// </summary>
        public virtual ItemManufacturing.ManufactureFailureReason CanManufacture(GeoFaction faction)
        {
            // Free storage is compared with StorageUsed.
            if (faction.GetTotalStorage() - faction.ItemStorage.GetStorageUsed() < StorageUsed)
                return ItemManufacturing.ManufactureFailureReason.NotEnoughSpace;
            if (!faction.Wallet.HasResources(ManufacturePrice))
                return ItemManufacturing.ManufactureFailureReason.NotEnoughResources;
            var manufacturableTag = GameUtl.GameComponent<SharedData>().SharedGameTags.ManufacturableTag;
            if (!Tags.Contains(manufacturableTag))
                return ItemManufacturing.ManufactureFailureReason.NotManufacturable;
            // Only items added to the faction's ManufacturableItems count as unlocked.
            return !faction.Manufacture.ManufacturableItems.Contains(this) ? ItemManufacturing.ManufactureFailureReason.NotUnlocked : ItemManufacturing.ManufactureFailureReason.None;
        }

        /// <summary>
        /// Called by ItemManufacturing when production completes. It adds a new GeoItem for this
        /// def to the faction's item storage.
        /// </summary>
        public virtual void OnManufacture(GeoFaction faction) => 
            faction.ItemStorage.AddItem(new GeoItem(this, 1, -1, null));

        public virtual float GetCostInManufacturePoints(GeoFaction faction) => this.ManufacturePointsCost;

        /// <summary>
        /// Returns null when no ViewElementDef is set.
        /// </summary>
        public virtual Sprite GetSmallIcon() => this.ViewElementDef?.InventoryIcon;

        public virtual Sprite GetDetailedImage() => this.ViewElementDef?.InventoryIcon;

        Sprite IManufacturable.SmallIcon => GetSmallIcon();

        Sprite IManufacturable.DetailedImage => GetDetailedImage();

        /// <summary>
        /// The Phoenixpedia entry is keyed by the asset name.
        /// </summary>
        string IPhoenixpediaEntrySource.PhoenixpediaEntryID => name;
    }
}
