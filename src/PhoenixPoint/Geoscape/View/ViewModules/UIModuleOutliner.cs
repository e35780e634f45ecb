/*
 * Builds the geoscape outliner, a list of rows for the viewer faction's vehicles and sites, where
 * each row is a prefab instance whose button reports its actor through OutlinerActorSelected.
 * RefreshOutliner rebuilds both lists from scratch and records each row in a dictionary keyed by
 * its actor. VehicleTravelStarted and VehicleArrived then refresh a single row through that
 * dictionary, so they depend on RefreshOutliner having run since the vehicle joined the faction.
 */
using System;
using System.Collections.Generic;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.UI;
using UnityEngine;
using UnityEngine.UI;
namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleOutliner : UIModuleBehavior
    {
        /// <summary>
        /// Invoked with the actor of a clicked row; it may stay null, and clicks then do nothing.
        /// </summary>
        public Action<GeoActor> OutlinerActorSelected;

        public void RefreshOutliner()
        {
            // Unity defers Destroy to the end of the frame, so the old rows stay children until
            // then and the new rows are added after them.
            foreach (object child in this.BaseItemsContainer.transform)
            {
                UnityEngine.Object.Destroy(((Transform)child).gameObject);
            }
            foreach (object child in this.VehicleItemsContainer.transform)
            {
                UnityEngine.Object.Destroy(((Transform)child).gameObject);
            }
            // Clearing keeps the maps matched to the rows being rebuilt; the same vehicle or site
            // appearing twice in the faction lists would make Add throw.
            this._vehicles.Clear();
            this._bases.Clear();
            foreach (GeoVehicle geoVehicle in this.Context.ViewerFaction.Vehicles)
            {
                GeoOutlinerVehicleItem vehicleItem = this.CreateOutlinerElement(this.VehicleItemPrefab, this.VehicleItemsContainer.transform, geoVehicle).GetComponent<GeoOutlinerVehicleItem>();
                vehicleItem.Refresh(geoVehicle);
                this._vehicles.Add(geoVehicle, vehicleItem);
            }
            foreach (GeoSite geoSite in this.Context.ViewerFaction.Sites)
            {
                GeoOutlinerBaseItem baseItem = this.CreateOutlinerElement(this.BaseItemPrefab, this.BaseItemsContainer.transform, geoSite).GetComponent<GeoOutlinerBaseItem>();
                baseItem.Refresh(geoSite);
                this._bases.Add(geoSite, baseItem);
            }
        }

        public void VehicleTravelStarted(GeoVehicle vehicle)
        {
            // Uses the indexer, so a vehicle that has no row yet throws KeyNotFoundException,
            // whereas VehicleArrived skips it.
            this._vehicles[vehicle].Refresh(vehicle);
        }

        public void VehicleArrived(GeoVehicle vehicle)
        {
            GeoOutlinerVehicleItem geoOutlinerVehicleItem;
            if (this._vehicles.TryGetValue(vehicle, out geoOutlinerVehicleItem))
            {
                geoOutlinerVehicleItem.Refresh(vehicle);
            }
        }

        private void SelectObject(GeoActor target)
        {
            // Reads the delegate into a local so the one checked for null is the one invoked.
            Action<GeoActor> outlinerActorSelected = this.OutlinerActorSelected;
            if (outlinerActorSelected == null)
            {
                return;
            }
            outlinerActorSelected(target);
        }

        private GameObject CreateOutlinerElement(GameObject prefab, Transform visualRoot, GeoActor actor)
        {
            GameObject row = UnityEngine.Object.Instantiate<GameObject>(prefab, visualRoot);
            // The lambda captures this row's actor, so each button selects its own actor; only the
            // first Button found in the row's hierarchy gets the listener.
            row.GetComponentInChildren<Button>().onClick.AddListener(delegate ()
            {
                this.SelectObject(actor);
            });
            return row;
        }

        public GameObject BaseItemsContainer;

        public GameObject VehicleItemsContainer;

        public GameObject BaseItemPrefab;

        public GameObject VehicleItemPrefab;

        public GeoscapeViewContext Context;

        /// <summary>
        /// Filled only by RefreshOutliner and used for the per-vehicle and per-site row refreshes.
        /// </summary>
        private readonly Dictionary<GeoSite, GeoOutlinerBaseItem> _bases = new Dictionary<GeoSite, GeoOutlinerBaseItem>();

        private readonly Dictionary<GeoVehicle, GeoOutlinerVehicleItem> _vehicles = new Dictionary<GeoVehicle, GeoOutlinerVehicleItem>();
    }
}
