using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.HavenDetails
{
    /// <summary>
    /// How the haven stands with the viewer faction on the haven details screen: its leader's and
    /// its owner faction's diplomacy toward the viewer.
    /// </summary>
    public class HavenInteractionController : MonoBehaviour
    {
        public Text LeaderDiplomacy;

        public Text FactionDiplomacy;

        public void SetHavenInteractions(GeoscapeViewContext context, GeoSite site)
        {
            GeoHaven haven = site.GetComponent<GeoHaven>();
            LeaderDiplomacy.text = haven.Leader.Diplomacy.GetDiplomacy(context.ViewerFaction).ToString();
            FactionDiplomacy.text = site.Owner.Diplomacy.GetDiplomacy(context.ViewerFaction).ToString();
        }
    }
}
