using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.UI
{
    /// <summary>
    /// A site's row in the outliner: its name.
    /// </summary>
    public class GeoOutlinerBaseItem : MonoBehaviour
    {
        public Text NameText;

        public void Refresh(GeoSite site)
        {
            NameText.text = site.LocalizedSiteName;
        }
    }
}
