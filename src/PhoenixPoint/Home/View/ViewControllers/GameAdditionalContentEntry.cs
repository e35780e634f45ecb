/*
 * Shows one additional content entry. SetEntitlementContent fills it from an entitlement
 * definition, and SetEntitlementContentAvailability shows either its unlocked or its locked group.
 * A click on its button is passed on through ContentClicked with the entry itself, so a single
 * listener can tell which of several entries was clicked.
 */
using System;
using Base.Platforms;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Home.View.ViewControllers
{
    public class GameAdditionalContentEntry : MonoBehaviour
    {
        /// <summary>
        /// Invoked with this entry. The handler that raises it is attached in Start, so until Start
        /// has run, button clicks reach no listener.
        /// </summary>
        public Action<GameAdditionalContentEntry> ContentClicked;

        public PhoenixGeneralButton ContentButton;
        public Toggle ActivateEntitlementToggle;
        public Image Background;
        public GameObject ContentUnlockedGroup;
        public GameObject ContentLockedGroup;
        public Text ContentUnlockedName;
        public Text ContentLockedName;

        [HideInInspector]
        public EntitlementDef Entitlement;

        private void Start()
        {
            ContentButton.PointerClicked += OnEntitlementContentButtonClicked;
        }

        /// <summary>
        /// Sets DLC entry content with data from <paramref name="dlcDef"/>.
        /// </summary>
        public void SetEntitlementContent(EntitlementDef dlcDef)
        {
            // Both name texts get the same localized name, so the label is right whichever group
            // is active.
            Entitlement = dlcDef;
            Background.sprite = dlcDef.Image;
            ContentLockedName.text = dlcDef.Name.Localize();
            ContentUnlockedName.text = dlcDef.Name.Localize();
        }

        /// <summary>
        /// Toggles butons that shows if content is unlocked.
        /// </summary>
        public void SetEntitlementContentAvailability(bool isContentUnlocked)
        {
            // After this call exactly one of the two groups is active.
            ContentUnlockedGroup.SetActive(isContentUnlocked);
            ContentLockedGroup.SetActive(!isContentUnlocked);
        }

        private void OnEntitlementContentButtonClicked()
        {
            ContentClicked?.Invoke(this);
        }
    }
}
