/*
 * Positions a pop-up action menu beside a roster item and relays its transfer requests. Show
 * places the panel at the item's top-right corner, remembers the item and opens the transfer
 * submenu found on the same object. When that submenu reports a transfer, the stored item is
 * passed out with both containers. When the submenu closes, this menu hides and raises its own
 * closed event.
 */
using System;
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
	public class GeoRosterActionMenu : MonoBehaviour
    {
        //Hack for action menu not going below screen
        [Tooltip("Hack for action menu not going below screen")]
        public float MinBottonPosition = 250;

        private GeoRosterTransferActionMenu _transferMenu;
        private GeoRosterSoldierActionsMenu _soldierActionsMenu;

        public float PanelOffset;

        public delegate void MenuClosedHandler();

        public event MenuClosedHandler OnMenuClosed;

        /// <summary>
        /// Raised with the item from the latest Show call, plus the source and destination
        /// containers reported by the transfer submenu.
        /// </summary>
        public Action<GeoRosterItem, IGeoCharacterContainer, IGeoCharacterContainer> ActionMenuTransferInitiated;

        private GeoRosterItem _actionRosterItem;
        void Awake() 
        {
            _transferMenu.OnMenuClosed += CloseMenu;
            _transferMenu.TransferInitiated += OnTransferInitiated;
        }

        public void Init(List<IGeoCharacterContainer> allContainers)
        {
            // The transfer submenu is looked up once on this GameObject and reused on later calls.
            if (_transferMenu == null) _transferMenu = GetComponent<GeoRosterTransferActionMenu>();

            _transferMenu.Init(allContainers);

            this.gameObject.SetActive(false);
        }

        public void Show(GeoRosterItem targetItem)
        {

            this.gameObject.SetActive(true);

            Vector3 newPosition = this.transform.position;

            var targetRectTransform = targetItem.transform as RectTransform;
            if(targetRectTransform != null)
            {
                var corners = new Vector3[4];
                // Unity fills the corners clockwise from bottom-left, so index 2 is top-right and
                // index 3 is bottom-right.
                targetRectTransform.GetWorldCorners(corners);

                newPosition = corners[2];
                float heightOffset = (newPosition.y - corners[3].y);
                // Keeps the bottom edge at or above MinBottonPosition while keeping the item's
                // height. Bottom 100, top 140 and a minimum of 250 give y 290; bottom 400 and top
                // 440 keep 440.
                float correctedY = Math.Max(corners[3].y, MinBottonPosition) + heightOffset;
                newPosition = new Vector3(newPosition.x + PanelOffset, correctedY, 0);
            }
                
            this.transform.position = newPosition;

            _actionRosterItem = targetItem;

            _transferMenu.Show(targetItem);
        }

        private void OnTransferInitiated(IGeoCharacterContainer sourceContainer, IGeoCharacterContainer destinationContainer)
        {
            if(ActionMenuTransferInitiated != null)
            {
                ActionMenuTransferInitiated(_actionRosterItem, sourceContainer, destinationContainer);
            }
        }

        public void CloseMenu()
        {
            this.gameObject.SetActive(false);

            if (OnMenuClosed != null)
            {
                OnMenuClosed();
            } 
        }

        public bool IsActive()
        {
            return this.gameObject.activeSelf;
        }
    }
}
