/*
 * Works as a pop-up action menu for one roster soldier. Show turns on every menu and static item
 * and stores the soldier; Hide turns them off. Each action method first closes the menu, which
 * hides it and raises OnMenuClosed, then raises its own event with the stored soldier.
 */
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
    public class GeoRosterSoldierActionsMenu : MonoBehaviour
    {
        public delegate void MenuClosedHandler();

        public delegate void SoldierActionHandler(GeoRosterItem item);

        [LinkableUIAsset]
        public Transform[] MenuItems;

        [LinkableUIAsset]
        public Transform[] StaticItems;

        /// <summary>
        /// Set by Show and never cleared by Hide, so an action after Hide still passes the last
        /// shown soldier; it is null before the first Show.
        /// </summary>
        private GeoRosterItem _targetItem;

        public event MenuClosedHandler OnMenuClosed;

        public event SoldierActionHandler OnEditSoldier;

        public event SoldierActionHandler OnSoldierProgression;

        public event SoldierActionHandler OnSoldierMutate;

        public void Init()
        {
            // Show never reactivates this GameObject, only the listed items.
            gameObject.SetActive(false);
        }

        public void Show(GeoRosterItem targetItem)
        {
            foreach (var menuItem in MenuItems)
            {
                menuItem.gameObject.SetActive(true);
            }
            foreach (var staticItem in StaticItems)
            {
                staticItem.gameObject.SetActive(true);
            }

            _targetItem = targetItem;
        }

        public void Hide()
        {
            foreach (var menuItem in MenuItems)
            {
                menuItem.gameObject.SetActive(false);
            }
            foreach (var staticItem in StaticItems)
            {
                staticItem.gameObject.SetActive(false);
            }
        }

        public void EditSoldier()
        {
            // Closing first means listeners get OnMenuClosed, with the menu already hidden, before
            // the action event.
            CloseMenu();
            OnEditSoldier?.Invoke(_targetItem);
        }

        public void SoldierProgression()
        {
            CloseMenu();
            OnSoldierProgression?.Invoke(_targetItem);
        }

        public void SoldierMutate()
        {
            CloseMenu();
            OnSoldierMutate?.Invoke(_targetItem);
        }

        public void CloseMenu()
        {
            Hide();
            OnMenuClosed?.Invoke();
        }
    }
}
