/*
 * Holds the geoscape actors near a controller cursor and lets the caller pick one of them. The
 * caller fills AvailableActors and CursorHitPoint. PopNextAvailableActor cycles through the list
 * by a stored index. PopActor returns an actor within 125 km of the hit point. UpdateVisuals
 * rebuilds one labelled entry per actor under SelectableObjectsRoot and marks the view's selected
 * actor. CleanUp resets the index and empties the list.
 */
using System.Collections.Generic;
using Base;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleControllerCrosshair : UIModuleBehavior
    {
        public GeoscapeViewContext Context;

        public Image Crosshair;

        public Image CrosshairLeft;

        public Image CrosshairRight;

        public List<GeoActor> AvailableActors;

        /// <summary>
        /// Index into AvailableActors of the actor last returned by PopNextAvailableActor. CleanUp
        /// sets it to -1.
        /// </summary>
        private int _currentlySelectedActorIndex;

        public Vector3 CursorHitPoint;

        public GameObject SelectableObjectsRoot;

        public GameObject SelectableGeoActorEntryPrefab;

        private void Awake()
        {
            this.CleanUpSelectebleEntries();
        }

        public GeoActor PopNextAvailableActor()
        {
            // An empty list returns null before the index is touched.
            if (this.AvailableActors.Count == 0)
            {
                return null;
            }
            // Global.IncRotate advances the index, bounded by the list's current count.
            this._currentlySelectedActorIndex = Global.IncRotate(this._currentlySelectedActorIndex, this.AvailableActors.Count);
            return this.AvailableActors[this._currentlySelectedActorIndex];
        }

        public GeoActor PopActor()
        {
            if (this.AvailableActors.Count == 0)
            {
                return null;
            }
            // A hit point of exactly Vector3.zero counts as no hit, so no actor is returned.
            if (this.CursorHitPoint == Vector3.zero)
            {
                return null;
            }
            // Actors are checked in list order, so the first one inside 125,000 m wins, not the
            // nearest. For example, if actors lie at 90 km and then 40 km, the 90 km one is
            // returned.
            foreach (GeoActor geoActor in this.AvailableActors)
            {
                if (GeoMap.Distance(geoActor.WorldPosition, this.CursorHitPoint).InMeters < 125000f)
                {
                    return geoActor;
                }
            }
            return null;
        }

        public void UpdateVisuals()
        {
            this.CleanUpSelectebleEntries();
            if (this.AvailableActors.Count > 0)
            {
                this.AddSelectableGeoActorEntries();
            }
        }

        public void CleanUp()
        {
            this._currentlySelectedActorIndex = -1;
            this.AvailableActors.Clear();
        }

        public void CleanUpSelectebleEntries()
        {
            // Unity's Object.Destroy takes effect after the current frame. The old entries
            // therefore still exist while UpdateVisuals adds the new ones.
            foreach (object child in this.SelectableObjectsRoot.transform)
            {
                Object.Destroy(((Transform)child).gameObject);
            }
        }

        private void AddSelectableGeoActorEntries()
        {
            for (int i = 0; i < this.AvailableActors.Count; i++)
            {
                // Actors that are neither GeoSite nor GeoVehicle keep this empty label.
                string label = string.Empty;
                if (this.AvailableActors[i] is GeoSite)
                {
                    GeoSite geoSite = (GeoSite)this.AvailableActors[i];
                    // Sites the viewer faction has inspected show their localized name, or their
                    // Type when that name is empty. Sites it has not inspected show "Unknown
                    // destination".
                    if (geoSite.GetInspected(this.Context.ViewerFaction))
                    {
                        label = ((string.IsNullOrEmpty(geoSite.SiteName.Localize(null))) ? ((GeoSite)this.AvailableActors[i]).Type.ToString() : geoSite.SiteName.Localize(null));
                    }
                    else
                    {
                        label = "Unknown destination";
                    }
                }
                else if (this.AvailableActors[i] is GeoVehicle)
                {
                    string vehicleName = ((GeoVehicle)this.AvailableActors[i]).VehicleDef.ViewElement.DisplayName1.Localize(null);
                    // A vehicle whose localized display name is empty is labelled "MANTICORE".
                    label = (string.IsNullOrEmpty(vehicleName) ? "MANTICORE" : vehicleName);
                }
                // The entry is highlighted when its actor is the one currently selected in the
                // geoscape view.
                bool isSelected = this.Context.View.SelectedActor == this.AvailableActors[i];
                Object.Instantiate<GameObject>(this.SelectableGeoActorEntryPrefab, this.SelectableObjectsRoot.transform).GetComponent<SelectableGeoActorEntryElementController>().SetText(label, isSelected);
            }
        }
    }
}
