/*
 * Fills four text labels on the haven details screen from a site and its haven component, dropping
 * any haven it held before taking the new one.
 */
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.HavenDetails
{
    /// <summary>
    /// The haven's name, owner, leader and population on the haven details screen.
    /// </summary>
    public class HavenInfoController : MonoBehaviour
    {
        public Text HavenName;

        public Text OwnerName;

        public Text LeaderName;

        public Text Population;

        private GeoHaven _haven;

        public void SetHavenInfo(GeoscapeViewContext context, GeoSite site)
        {
            Deinit();
            // The site must carry a GeoHaven component, since the leader and population lines read
            // from it.
            _haven = site.GetComponent<GeoHaven>();
            HavenName.text = site.LocalizedSiteName;
            OwnerName.text = site.Owner.Name.Localize();
            LeaderName.text = _haven.LeaderName;
            Population.text = _haven.Population.ToString();
        }

        public void Deinit()
        {
            _haven = null;
        }
    }
}
