/*
 * Aircraft item definition that replaces ItemDef's manufacturing hooks. Its checks look at the
 * wallet and the Phoenix faction's aircraft capacity instead of storage, tags or unlocks. On
 * completion it deploys a vehicle rather than adding an item to storage. In haven-manufacturing
 * mode it costs a fixed FactoryManufactureCost in points; in that mode ItemManufacturing also
 * takes no resources.
 */
using System;
using System.Linq;
using UnityEngine;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Common.UI;
using Base.Core;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.UI;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Common.Entities.Items
{
    [SerializeType(InheritCustomCreateFrom = typeof(ItemDef))]
    [CreateAssetMenu(fileName = "AicraftDef", menuName = "Defs/Entities/Item/Aircraft")]
    public class VehicleItemDef : ItemDef
	{
        public ComponentSetDef ComponentSetDef;
        public LocalizedTextBind ShortDescription;

        [Tooltip("Cost for manufacturing through factory haven zones")]
        public int FactoryManufactureCost = 5_000;

        /// <summary>
        /// Unlike the base version, there are no storage, manufacturable-tag or unlock checks.
        /// Resources come first, then the vehicle bay. For example, capacity 4 with 4 vehicles
        /// gives NotEnoughSpaceVehicleBay. Factions other than GeoPhoenixFaction skip the capacity
        /// check.
        /// </summary>
        public override ItemManufacturing.ManufactureFailureReason CanManufacture(GeoFaction faction)
        {
            if (!faction.Wallet.HasResources(ManufacturePrice))
            {
                return ItemManufacturing.ManufactureFailureReason.NotEnoughResources;
            }

            var phoFaction = faction as GeoPhoenixFaction;
            if (phoFaction != null && phoFaction.AircraftVehicleCapacity <= phoFaction.Vehicles.Count())
            {
                return ItemManufacturing.ManufactureFailureReason.NotEnoughSpaceVehicleBay;
            }

            return ItemManufacturing.ManufactureFailureReason.None;
        }

        public override void OnManufacture(GeoFaction faction)
        {
            // Asks the geoscape view of the faction's first site to prepare deployment of the
            // vehicle's component set. Nothing is added to item storage.
            faction.Sites.First().GeoLevel.View.PrepareDeployAsset(faction, null, ComponentSetDef, RelatedItemDef);
        }
		
        public override float GetCostInManufacturePoints(GeoFaction faction)
		{
            if (!faction.Def.UseHavenManufacturing)
            {
                return base.GetCostInManufacturePoints(faction);
            }
            return FactoryManufactureCost;
        }

        public override Sprite GetSmallIcon()
        {
            return ViewElementDef?.InventoryIcon;
        }

        public override Sprite GetDetailedImage()
        {
            return ViewElementDef?.InventoryIcon;
        }
    } 
}
