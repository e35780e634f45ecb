using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.UI
{
    /// <summary>
    /// A vehicle's row in the outliner: its name and the site it flies to or stands at.
    /// </summary>
    public class GeoOutlinerVehicleItem : MonoBehaviour
    {
        public Text NameText;

        public Text LocationText;

        public void Refresh(GeoVehicle vehicle)
        {
            NameText.text = vehicle.Name;
            GeoSite site = vehicle.Travelling ? vehicle.FinalDestination : vehicle.CurrentSite;
            LocationText.text = site != null ? site.LocalizedSiteName : string.Empty;
        }
    }
}
