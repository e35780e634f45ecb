/*
 * Drives the new game settings screen. It passes start and back clicks on, and it shows the
 * description of the hovered option or, when none is hovered, of the last selected main option. It
 * also lists additional content entries that the player can switch on or off.
 * InitEntitlementContent must run before GetActivatedEntitlements or GetDeactivatedEntitlements,
 * because it collects the entries and the platform entitlements they rely on. Entries are filled
 * from the platform's available entitlements, sorted by sort order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Platforms;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Home.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Home.View.ViewModules
{
    public class UIModuleGameSettings : UIModuleBehavior
    {
        [LinkableUIAsset]
        public Button StartButton;
        [LinkableUIAsset]
        public PhoenixGeneralButton BackButton;
        [LinkableUIAsset]
        public OptionListViewController MainOptions;
        [LinkableUIAsset]
        public OptionListViewController SecondaryOptions;
        [LinkableUIAsset]
        public Text OptionDescription;
        [LinkableUIAsset]
        public GameObject GameAddiotionalContentGroup;

        [Header("Localizations")]
        public LocalizedTextBind TutorialOptionText;
        public LocalizedTextBind TutorialOptionDetails;
        public LocalizedTextBind IronmanModeOptionText;

        public event Action OnConfirm;
        /// <summary>
        /// A plain delegate field, not an event, so other code can assign or invoke it directly.
        /// </summary>
        public Action OnBack;

        /// <summary>
        /// The description shown when the pointer is over no option. It is replaced each time a
        /// main option is selected and is null until then.
        /// </summary>
        private LocalizedTextBind DefaultDescription;

        private List<GameAdditionalContentEntry> _gameEntitlementContentEntries;
        private PlatformEntitlement _platformEntitlements;

        public void Start()
        {
            StartButton.onClick.AddListener(OnConfirmClicked);
            BackButton.PointerClicked += OnBackButtonClicked;

            MainOptions.OnPointerOverElement += OnPointerOverElement;
            MainOptions.OnElementSelected += MainOptions_OnElementSelected;
            // Only main options change the default description when selected; secondary options
            // show their description only while hovered.
            SecondaryOptions.OnPointerOverElement += OnPointerOverElement;
        }

        public void InitEntitlementContent()
        {
            // Entries are collected and subscribed only once, so later calls refresh the content
            // without adding duplicate click handlers.
            if (_gameEntitlementContentEntries == null)
            {
                _gameEntitlementContentEntries = new List<GameAdditionalContentEntry>();
                GameAddiotionalContentGroup.transform.GetComponentsFromContainer(_gameEntitlementContentEntries);

                foreach (var entitlementContentEntry in _gameEntitlementContentEntries)
                {
                    entitlementContentEntry.ContentClicked += OnEntitlementContentButtonClicked;
                }
            }

            // The entitlements are fetched again on every call, so a change in ownership shows
            // after the next InitEntitlementContent.
            _platformEntitlements = GameUtl.GameComponent<PhoenixGame>().Platform.GetPlatformEntitlement();
            SetEntitlementContent(_platformEntitlements);
        }

        public List<EntitlementDef> GetActivatedEntitlements()
        {
            // Entries that SetEntitlementContent left hidden are skipped, so only entries that
            // show a current entitlement are counted.
            var activeEntitlements = _gameEntitlementContentEntries.Where(e => e.gameObject.activeSelf && e.ActivateEntitlementToggle.isOn);
            return activeEntitlements.Select(e => e.Entitlement).ToList();
        }

        public List<EntitlementDef> GetDeactivatedEntitlements()
        {
            var activeEntitlements = _gameEntitlementContentEntries.Where(e => e.gameObject.activeSelf && !e.ActivateEntitlementToggle.isOn);
            return activeEntitlements.Select(e => e.Entitlement).ToList();
        }

        private void SetEntitlementContent(PlatformEntitlement additionalContent)
        {
            var optionsComponent = GameUtl.GameComponent<OptionsComponent>();
            var optionsSettingsDef = GameUtl.GameComponent<OptionsManager>().OptionsManagerDef;

            var disabled = new List<EntitlementDef>();
            // An empty list is passed as the default for the saved list of DLCs disabled for new
            // games.
            disabled = optionsComponent.Options.Get(optionsSettingsDef.NewGameDisabledDLCsOption, disabled);

            foreach (var entitlementEntry in _gameEntitlementContentEntries)
            {
                // All entries are hidden first, so entries beyond the number of available
                // entitlements stay hidden.
                entitlementEntry.gameObject.SetActive(false);
            }

            var availableEntitlements = additionalContent.GetAvailableEntitlements().ToList();
            // When the platform offers more entitlements than there are entries, an error is
            // logged and every entry stays hidden. For example, 5 entitlements and 4 entries show
            // none.
            if (availableEntitlements.Count > _gameEntitlementContentEntries.Count)
            {
                Debug.LogError("There're more platform entitlements entries than module button entries.");
                return;
            }

            // Ascending SortOrder, so entry i shows the i-th entitlement in that order.
            availableEntitlements.Sort((d1, d2) => d1.SortOrder.CompareTo(d2.SortOrder));

            for (var i = 0; i < availableEntitlements.Count; i++)
            {
                _gameEntitlementContentEntries[i].SetEntitlementContent(availableEntitlements[i]);
                var contentUnlocked = additionalContent.IsUserEntitledFor(availableEntitlements[i]);
                _gameEntitlementContentEntries[i].SetEntitlementContentAvailability(contentUnlocked);
                _gameEntitlementContentEntries[i].gameObject.SetActive(true);
                // Only owned content has its toggle set here; the toggle of a locked entry is left
                // as it was.
                if (contentUnlocked)
                {
                    // An owned entitlement starts switched on unless it appears in the saved
                    // disabled list; if it is listed, its toggle starts off.
                    var toggleOn = !disabled.Contains(availableEntitlements[i]);
                    _gameEntitlementContentEntries[i].ActivateEntitlementToggle.isOn = toggleOn;
                }
            }
        }

        private void MainOptions_OnElementSelected(GameOptionViewController option)
        {
            DefaultDescription = option.Description;
            SetDescription(DefaultDescription);
        }

        private void OnPointerOverElement(GameOptionViewController option)
        {
            // Pointer exit passes null, which falls back to the description of the last selected
            // main option.
            SetDescription(option?.Description ?? DefaultDescription);
        }

        private void SetDescription(LocalizedTextBind text)
        {
            // The null-conditional passes a null term when there is no description, for example
            // before any main option has been selected.
            OptionDescription.GetComponent<I2.Loc.Localize>().SetTerm(text?.LocalizationKey);
        }

        private void OnConfirmClicked()
        {
            OnConfirm?.Invoke();
        }

        private void OnBackButtonClicked()
        {
            OnBack?.Invoke();
        }

        private void OnEntitlementContentButtonClicked(GameAdditionalContentEntry entitlementEntry)
        {
            // For owned content a click inverts its toggle. For content the user is not entitled
            // to, it asks the platform to show information about that entitlement.
            if (_platformEntitlements.IsUserEntitledFor(entitlementEntry.Entitlement))
            {
                entitlementEntry.ActivateEntitlementToggle.isOn = !entitlementEntry.ActivateEntitlementToggle.isOn;
            }
            else
            {
                _platformEntitlements.OpenEntitlementInfo(entitlementEntry.Entitlement);
            }
        }
    }
}
