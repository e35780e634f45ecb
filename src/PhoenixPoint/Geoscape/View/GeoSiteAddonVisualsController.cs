/*
 * Shows or hides two addon indicators under a container, driven by the flags on a site's addon
 * definitions. The last applied list is cached so that repeated calls with the same sequence do no
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoSiteAddonVisualsController : MonoBehaviour
    {
        public void SetVisible(bool visible)
        {
            if (this.AddonsContainer.gameObject.activeSelf != visible)
            {
                this.AddonsContainer.gameObject.SetActive(visible);
            }
        }

        public void SetAddons(IEnumerable<GeoSiteAddonDef> addons)
        {
            // Change detection compares the counts first and then the elements in order. The same
            // defs in a different order count as changed: cached [A, B] against new [B, A] differs
            // at index 0.
            bool changed = this._activeAddons.Count != addons.Count<GeoSiteAddonDef>();
            if (!changed)
            {
                int index = 0;
                foreach (GeoSiteAddonDef addon in addons)
                {
                    if (this._activeAddons[index] != addon)
                    {
                        changed = true;
                        break;
                    }
                    index++;
                }
            }
            if (!changed)
            {
                return;
            }

            bool hasRadar = false;
            bool hasRefill = false;
            foreach (GeoSiteAddonDef addon in addons)
            {
                if (addon.Radar)
                {
                    hasRadar = true;
                }
                if (addon.Refill)
                {
                    hasRefill = true;
                }
            }
            // Child 0 of the container is the refill indicator and child 1 the radar indicator, so
            // the container needs at least two children. One addon with a flag is enough to switch
            // its indicator on.
            this.AddonsContainer.GetChild(0).gameObject.SetActive(hasRefill);
            this.AddonsContainer.GetChild(1).gameObject.SetActive(hasRadar);

            // The cache is replaced only after the indicators are updated, so the next call with
            // the same sequence returns early.
            this._activeAddons.Clear();
            this._activeAddons.AddRange(addons);
        }

        [LinkableUIAsset]
        public Transform AddonsContainer;

        /// <summary>
        /// Addon defs last applied, kept in the order they were given.
        /// </summary>
        private List<GeoSiteAddonDef> _activeAddons = new List<GeoSiteAddonDef>();
    }
}
