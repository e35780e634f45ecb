/*
 * Picks a localized display name for a site from whether the viewer can see it and has inspected
 * it, then writes it to a UI text label. Hidden sites get an empty name.
 */
using System;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoSiteDetailsVisualsController : MonoBehaviour
    {
        /// <summary>
        /// The label is written on every call, whether or not the cached name changed.
        /// </summary>
        private void SetName(string text)
        {
            if (this._displayName != text)
            {
                this._displayName = text;
            }
            this.NameLabel.text = this._displayName;
        }

        public void SetDetails(GeoSite site, GeoFaction viewer)
        {
            // The empty string remains when the site is not visible to the viewer, or when it is
            // inspected but its type has no case below, such as a mist generator.
            string siteName = string.Empty;
            if (site.GetVisible(viewer) && site.GetInspected(viewer))
            {
                switch (site.Type)
                {
                    case GeoSiteType.AlienBase:
                        // Alien base sites must carry a GeoAlienBase component; the name comes
                        // from its base type def.
                        siteName = site.GetComponent<GeoAlienBase>().AlienBaseTypeDef.Name.Localize(null);
                        break;
                    case GeoSiteType.PhoenixBase:
                    case GeoSiteType.Haven:
                        siteName = site.SiteName.Localize(null);
                        break;
                    case GeoSiteType.Scavenging:
                        siteName = this.ScaveningSiteText.Localize(null);
                        break;
                    case GeoSiteType.Exploration:
                        siteName = this.ExplorationSiteText.Localize(null);
                        break;
                }
            }
            else if (site.GetVisible(viewer) && !site.GetInspected(viewer))
            {
                // A visible but uninspected site shows generic unknown text instead of its real
                // name.
                siteName = this.UnknownSiteText.Localize(null);
            }
            this.SetName(siteName);
        }

        [LinkableUIAsset]
        public Text NameLabel;

        [Tooltip("Localizations")]
        public LocalizedTextBind ScaveningSiteText;

        public LocalizedTextBind ExplorationSiteText;

        public LocalizedTextBind UnknownSiteText;

        /// <summary>
        /// Name last written to the label.
        /// </summary>
        private string _displayName;
    }
}
