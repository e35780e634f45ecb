using Base.UI;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
    /// <summary>
    /// Shows one attitude change as an icon plus a signed number, colored by the sign. A faction
    /// shows its own icon, while every leader shares LeaderIconAsset.
    /// </summary>
    public class AttitudeChangeElement : MonoBehaviour
    {
        [LinkableUIAsset]
        public Text Attitude;
        [LinkableUIAsset]
        public Image Icon;
        [LinkableUIAsset]
        public UIColorController AttitudeColorController;
        public Sprite LeaderIconAsset;
        UIColorController _attitudeColorController;

        public void SetFactionAttitude(GeoFactionDef factionDef, int attitude)
        {
            Icon.sprite = factionDef.GeoFactionViewDef.FactionIcon;

            SetAttitude(attitude);
        }

        /// <summary>
        /// Maps the sign to text and color: 5 gives "+5" in the normal color, -3 gives "-3" with
        /// the warning color, and 0 gives "0" in the secondary color. UpdateColor runs last so the
        /// color uses both flags.
        /// </summary>
        private void SetAttitude(int attitude)
        {
            if (attitude > 0)
            {
                Attitude.text = $"+{attitude}";
                AttitudeColorController.UseSecondaryColor = false;
                AttitudeColorController.WarningActive = false;
            }
            else if (attitude < 0)
            {
                Attitude.text = $"{attitude}";
                AttitudeColorController.UseSecondaryColor= false;
                AttitudeColorController.WarningActive= true;

            }
            else
            {
                Attitude.text = $"{attitude}";
                AttitudeColorController.UseSecondaryColor = true;
                AttitudeColorController.WarningActive = false;
            }
            AttitudeColorController.UpdateColor();
        }

        /// <summary>
        /// The leader argument is not read. Only the shared icon and the value are shown.
        /// </summary>
        public void SetLeaderAttitude(GeoHavenLeader leader, int attitude)
        {
            Icon.sprite = LeaderIconAsset;
            SetAttitude(attitude);
        }
    }
}
