/*
 * Roster row for a contained alien whose kill button raises KillAlien with this row; the removal
 * itself is left to whoever subscribes.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
    public class GeoRosterAlienContainmentItem : GeoRosterItem
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]public PhoenixGeneralButton KillAlienButton;

        /// <summary>
        /// Passing the row itself lets one handler serve every row.
        /// </summary>
        public Action<GeoRosterAlienContainmentItem> KillAlien;
        private void Awake()
        {
            KillAlienButton.PointerClicked += OnKillAlienButton;
        }

        private void OnKillAlienButton()
        {
            if (KillAlien != null)
            {
                KillAlien(this);
            }
        }
    }
}
