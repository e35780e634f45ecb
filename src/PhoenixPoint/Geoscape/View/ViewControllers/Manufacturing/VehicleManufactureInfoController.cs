/*
 * Fills a vehicle info panel for a manufacturable vehicle item: up to two weapon slots and four
 * stat rows. SetVehicleInfo gathers the stat row components under VehicleStatsRoot on first use,
 * then picks the ground-vehicle or aircraft layout from the item's definition type. Any other item
 * type leaves the panel as it was. Both layouts first hide every stat row, then fill rows 0 to 3
 * with a localized label and a value. The weapon slots, wired in Awake, show a moving tooltip
 * while the pointer is over them.
 */
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using Base.Utils.Maths;
using I2.Loc;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Inventory;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing
{
    public class VehicleManufactureInfoController : MonoBehaviour
    {
        public GameObject ItemHoldersRoot;
        public UIInventorySlot WeaponSlot1;
        public UIInventorySlot WeaponSlot2;

        public GameObject VehicleStatsRoot;

        public UIGeoItemTooltip MovingInventoryTooltip;

        /// <summary>
        /// Filled on the first SetVehicleInfo call and reused after that. SetEntry indexes it
        /// directly, so VehicleStatsRoot must hold at least four stat components.
        /// </summary>
        private List<UIInventoryTooltipItemStat> _vehicleStatEntries;

        [Header("Aircraft Keys")]
        public LocalizedTextBind AircraftSpeedText;
        public LocalizedTextBind AircraftMaximumRangeText;
        public LocalizedTextBind AircraftSpaceForUnitsText;
        public LocalizedTextBind AircraftMaintenancePoints;

        [Header("Ground vehicle keys")]
        public LocalizedTextBind VehicleCapacityText;
        public LocalizedTextBind VehicleSpeedText;
        public LocalizedTextBind VehicleHitPointsText;
        public LocalizedTextBind VehicleArmorText;

        private void Awake()
        {
            LinkItemToEvents(WeaponSlot1);
            LinkItemToEvents(WeaponSlot2);
        }

        public void SetVehicleInfo(ItemDef item)
        {
            if (_vehicleStatEntries == null)
            {
                _vehicleStatEntries = new List<UIInventoryTooltipItemStat>();
                UIUtil.GetComponentsFromContainer(VehicleStatsRoot.transform, _vehicleStatEntries);
            }

            // The ground-vehicle check comes first, so an item that matches both types gets the
            // ground layout.
            if (item is GroundVehicleItemDef)
            {
                SetGroundVehicleInfo((GroundVehicleItemDef)item);
            }
            else if (item is VehicleItemDef)
            {
                // The cast selects the private VehicleItemDef overload instead of calling this
                // method again.
                SetVehicleInfo((VehicleItemDef)item);
            }
        }

        private void LinkItemToEvents(UIInventorySlot itemSlot)
        {
            itemSlot.OnPointerEnteredHandlers.AddUnique(slot =>
            {
                // The as-cast gives null when the slot holds an item that is not a GeoItem.
                GeoItem item = slot.Item as GeoItem;
                                MovingInventoryTooltip.ShowStats(item, slot.transform);
            }, 0);
            itemSlot.OnPointerExitedHandlers.AddUnique(slot =>
            {
                MovingInventoryTooltip.HideStats();
            }, 0);
        }
        private void SetGroundVehicleInfo(GroundVehicleItemDef groundVehicleItem)
        {
            PrepareEntries();
            // Ready items take priority: if there are any, only the first is shown, in slot 1.
            // Otherwise the weapons among the armour items fill one or two slots.
            if (groundVehicleItem.VehicleClassDef.InitialReadyItems.Length == 0)
            {
                if (groundVehicleItem.VehicleClassDef.InitialArmourItems.Length == 0)
                {
                    // With no ready items and no armour items, the whole weapon holder row is
                    // hidden.
                    ItemHoldersRoot.SetActive(false);
                }
                else
                {
                    ItemDef[] items = groundVehicleItem.VehicleClassDef.InitialArmourItems.Where(i => i is WeaponDef).ToArray();

                    // If armour items exist but none is a WeaponDef, neither branch runs and the
                    // slots keep whatever state they had before.
                    if (items.Length == 1)
                    {
                        WeaponSlot1.Item = new GeoItem(items[0], 1);
                        WeaponSlot2.gameObject.SetActive(false);
                        WeaponSlot1.gameObject.SetActive(true);
                        ItemHoldersRoot.SetActive(true);
                    }
                    else if (items.Length > 1)
                    {
                        // With three or more weapons, only the first two are shown.
                        WeaponSlot1.Item = new GeoItem(items[0], 1);
                        WeaponSlot2.Item = new GeoItem(items[1], 1);

                        WeaponSlot1.gameObject.SetActive(true);
                        WeaponSlot2.gameObject.SetActive(true);
                        ItemHoldersRoot.SetActive(true);
                    }
                }
            }
            else
            {
                WeaponSlot1.Item = new GeoItem(groundVehicleItem.VehicleClassDef.InitialReadyItems[0], 1);

                WeaponSlot2.gameObject.SetActive(false);
                WeaponSlot1.gameObject.SetActive(true);
                ItemHoldersRoot.SetActive(true);
            }

            // Ground vehicles use rows in the order capacity, speed, hit points and armor.
            // Aircraft fill the same four rows with their own labels.
            SetEntry(0, VehicleCapacityText, groundVehicleItem.DataDef.Capacity);
            SetEntry(1, VehicleSpeedText, groundVehicleItem.DataDef.Speed);
            SetEntry(2, VehicleHitPointsText, groundVehicleItem.DataDef.HitPoints);
            SetEntry(3, VehicleArmorText, groundVehicleItem.DataDef.Armor);
        }

        private void SetVehicleInfo(VehicleItemDef vehicleItem)
        {
            PrepareEntries();
            ItemHoldersRoot.SetActive(false);

            GeoVehicleDef geoVehicleDef = vehicleItem.ComponentSetDef.GetComponentDef<GeoVehicleDef>();

            SetEntry(0, AircraftSpaceForUnitsText, geoVehicleDef.BaseStats.SpaceForUnits);
            // Speed and range are read through RoundedValue, while space for units and maintenance
            // points are passed as they are.
            SetEntry(1, AircraftSpeedText, geoVehicleDef.BaseStats.Speed.RoundedValue);
            SetEntry(2, AircraftMaximumRangeText, geoVehicleDef.BaseStats.MaximumRange.RoundedValue);
            SetEntry(3, AircraftMaintenancePoints, geoVehicleDef.BaseStats.MaxMaintenancePoints);
        }
        private void PrepareEntries()
        {
            // Hiding every row first means that any rows past index 3 stay hidden, and nothing
            // from the previous layout shows through.
            foreach (UIInventoryTooltipItemStat statEntry in _vehicleStatEntries)
            {
                statEntry.gameObject.SetActive(false);
            }
        }
        private void SetEntry(int index, LocalizedTextBind bind, float value)
        {
            // The index must be below the number of collected stat rows; here it is always 0 to 3.
            _vehicleStatEntries[index].SetRawStats(bind, value);
            _vehicleStatEntries[index].gameObject.SetActive(true);
        }
    }
}
