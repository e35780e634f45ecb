/*
 * Defines a ground vehicle as a manufacturable item. It checks that the faction can pay and, for
 * the Phoenix faction, that the vehicle bay has room. On manufacture it creates a character from
 * the related def's vehicle class and passes it to the geoscape view to be deployed. The small
 * icon and the detailed image are both the inventory icon.
 */
using System.Linq;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Items
{
    [CreateAssetMenu(fileName = "GroundVehicleItemDef", menuName = "Defs/Entities/Item/Ground Vehicle")]
    [SerializeType(InheritCustomCreateFrom = typeof(ItemDef))]
    public class GroundVehicleItemDef : ItemDef
    {
        public CharacterClassDef VehicleClassDef;

        public LocalizedTextBind ShortDescription;

        public GroundVehicleGeoDataDef DataDef;

        /// <summary>
        /// Resources are checked before bay space, so a faction short of both gets
        /// NotEnoughResources. Only GeoPhoenixFaction is checked for space: with capacity 2 and two
        /// vehicles, 2 &lt;= 2 gives NotEnoughSpaceVehicleBay.
        /// </summary>
        public override ItemManufacturing.ManufactureFailureReason CanManufacture(GeoFaction faction)
        {
            if (!faction.Wallet.HasResources(ManufacturePrice)) { return ItemManufacturing.ManufactureFailureReason.NotEnoughResources; }
            if (faction is GeoPhoenixFaction phoenixFaction
            && phoenixFaction.GroundVehicleCapacity <= phoenixFaction.GroundVehicles.Count()) { return ItemManufacturing.ManufactureFailureReason.NotEnoughSpaceVehicleBay; }
            return ItemManufacturing.ManufactureFailureReason.None;
        }

        public override void OnManufacture(GeoFaction faction)
        {
            // First throws when the faction has no sites; the site supplies only the level used to
            // create and deploy the character.
            GeoSite geoSite = faction.Sites.First();
            GeoCharacter character = geoSite.GeoLevel.CreateCharacter(((GroundVehicleItemDef)this.RelatedItemDef).VehicleClassDef, faction, (Characters.CharacterIdentity)null);
            geoSite.GeoLevel.View.PrepareDeployAsset(faction, character, null, this.RelatedItemDef);
        }

        public override Sprite GetSmallIcon()
        {
            // Null when no view element def is set.
            return ViewElementDef?.InventoryIcon;
        }

        public override Sprite GetDetailedImage()
        {
            return ViewElementDef?.InventoryIcon;
        }
    }
}
