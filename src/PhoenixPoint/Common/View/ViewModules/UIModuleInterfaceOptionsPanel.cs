/*
 * Runs an interface options panel with a gamepad toggle, a subtitles toggle, a language dropdown,
 * and read-only gamepad and keyboard-mouse control scheme views. Start subscribes the button
 * handlers once, and Init fills every control from the input controller, the options store and the
 * localization manager. Changes are written straight back: the gamepad toggle goes to the
 * InputController, subtitles go to the options store, and the dropdown sets
 * LocalizationManager.CurrentLanguage. The two mapping panels and the back button are opened by
 * the scheme buttons and closed together by HideMappingPanels. Deinit removes the gamepad and
 * language listeners that Init adds.
 */
using Base.Core;
using Base.Input;
using Base.Platforms;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleInterfaceOptionsPanel : MonoBehaviour, ISubmenu
    {
        /// <summary>
        /// Looks up the OptionsManager game component the first time it is needed and caches it. A
        /// new lookup runs whenever the cached field compares as null.
        /// </summary>
        private OptionsManager OptionsManager
        {
            get
            {
                if (!(_optionsManager != null))
                {
                    return _optionsManager = GameUtl.GameComponent<OptionsManager>();
                }
                return _optionsManager;
            }
        }

        /// <summary>
        /// These click handlers are attached only here, once per object, unlike the toggle and
        /// dropdown listeners that Init attaches.
        /// </summary>
        private void Start()
        {
            GeoscapeMappingButton.PointerClicked += OnGeoscapeMappingClicked;
            TacticalMappingButton.PointerClicked += OnTacticalMappingClicked;
            ShowGamepadSchemeButton.PointerClicked += OnShowGamepadSchemeButtonClicked;
            ShowKeyboardMouseButton.PointerClicked += OnShowKeyboardMouseSchemeButtonClicked;
            BackButton.PointerClicked += OnBackButtonClicked;
        }

        /// <summary>
        /// Visibility is set first, and any open mapping panel is cleared when hiding. The language
        /// flag is stored before the parameterless Init reads it through SetupLanguageDropdown.
        /// </summary>
        public void Init(bool setActive, bool languageChangeAllowed)
        {
            gameObject.SetActive(setActive);
            if (!setActive)
            {
                HideMappingPanels();
            }
            this._isLanguageChangeAllowed = languageChangeAllowed;
            Init();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            HideMappingPanels();
        }

        /// <summary>
        /// Requires that PhoenixGame carries an InputController. It is fetched on the first call
        /// and reused afterwards, including by Scroller.Init.
        /// </summary>
        public void Init()
        {
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            if (_inputController == null)
            {
                _inputController = phoenixGame.GetComponent<InputController>();
            }
            // The gamepad scheme shown at first follows the mode being played. It is tactical if
            // the current level has a TacticalLevelController and geoscape otherwise, and the
            // matching tab button is marked selected.
            if (GameUtl.CurrentLevel().GetComponent<PhoenixPoint.Tactical.Levels.TacticalLevelController>() != null)
            {
                GamepadMapping.SetScheme(TacticalControlsDef);
                TacticalMappingButton.IsSelected = true;
                TacticalMappingButton.ResetButtonAnimations();
            }
            else
            {
                GamepadMapping.SetScheme(GeoscapeControlsDef);
                GeoscapeMappingButton.IsSelected = true;
                GeoscapeMappingButton.ResetButtonAnimations();
            }
            GamepadEnabledToggle.onValueChanged.AddListener(OnGamePadEnabledToggle);
            // Assigning isOn after adding the listener raises OnGamePadEnabledToggle when the
            // value changes, which writes the same setting back to the input controller.
            GamepadEnabledToggle.isOn = _inputController.IsGamepadEnabled;
            SetupLanguageDropdown(this._isLanguageChangeAllowed);
            PlatformData.AvailableOptions availableOptions = OptionsManager.OptionsComponent.Platform.GetPlatformData().GetAvailableOptions();
            // PC and UWP show the gamepad toggle and Xbox hides it. Any other platform value
            // leaves its active state as it was.
            if (availableOptions == PlatformData.AvailableOptions.PC_Options || availableOptions == PlatformData.AvailableOptions.UWP_Options)
            {
                GamepadEnabledToggle.gameObject.SetActive(true);
            }
            else if (availableOptions == PlatformData.AvailableOptions.XBox_Options)
            {
                GamepadEnabledToggle.gameObject.SetActive(false);
            }
            KeyboardMouseMapping.SetKeyboardBindings(KeyboardMouseBindings);
            SubtitlesEnabledToggle.onValueChanged.AddListener(OnSubtitlesEnabledToggle);
            // Subtitles count as enabled when no value has been stored under
            // SubtitlesEnabledOption yet.
            SubtitlesEnabledToggle.isOn = OptionsManager.OptionsComponent.Options.Get(SubtitlesEnabledOption, true);
            Scroller.Init(_inputController);
        }

        public void Deinit()
        {
            GamepadEnabledToggle.onValueChanged.RemoveListener(OnGamePadEnabledToggle);
            this.LanguageSelectionDropdown.onValueChanged.RemoveListener(OnLanguageChanged);
            HideMappingPanels();
        }

        /// <summary>
        /// The back button is only meant to be visible while a mapping panel is open, so it is
        /// hidden together with both panels.
        /// </summary>
        public void HideMappingPanels()
        {
            this.KeyboardMouseMapping.gameObject.SetActive(false);
            this.GamepadMapping.gameObject.SetActive(false);
            BackButton.gameObject.SetActive(false);
        }

        private void OnGamePadEnabledToggle(bool newValue)
        {
            _inputController.SetGamepadSettings(newValue);
        }

        private void OnGeoscapeMappingClicked()
        {
            GamepadMapping.SetScheme(GeoscapeControlsDef);
            // Selection goes through the button's TabbingControl so the other tab is deselected.
            GeoscapeMappingButton.TabbingControl.SelectedButton = GeoscapeMappingButton;
        }

        private void OnTacticalMappingClicked()
        {
            GamepadMapping.SetScheme(TacticalControlsDef);
            TacticalMappingButton.TabbingControl.SelectedButton = TacticalMappingButton;
        }

        private void SetupLanguageDropdown(bool allowed)
        {
            this.LanguageSelectionDropdown.transform.parent.gameObject.SetActive(allowed);
            if (!allowed)
            {
                return;
            }
            // The options are rebuilt on every call. Each entry shows only the language icon, and
            // entries keep the order of OptionsManagerDef.Languages, so a dropdown index maps
            // straight back to that list in OnLanguageChanged.
            this.LanguageSelectionDropdown.ClearOptions();
            string currentLanguage = LocalizationManager.CurrentLanguage;
            int selectedIndex = 0;
            int optionIndex = 0;
            foreach (OptionsManager.LanguageOption languageOption in OptionsManager.OptionsManagerDef.Languages)
            {
                this.LanguageSelectionDropdown.options.Add(new Dropdown.OptionData(languageOption.Icon));
                // For example, with languages [A, B, C] and current language B, selectedIndex
                // becomes 1. If no key matches, it stays at 0.
                if (languageOption.Key == currentLanguage)
                {
                    selectedIndex = optionIndex;
                }
                optionIndex++;
            }
            // The value is set before the listener is added, so the initial selection does not
            // call OnLanguageChanged.
            this.LanguageSelectionDropdown.value = selectedIndex;
            this.LanguageSelectionDropdown.onValueChanged.AddListener(this.OnLanguageChanged);
            // This guard avoids indexing an empty list. With no languages, the caption image is
            // left untouched.
            if (OptionsManager.OptionsManagerDef.Languages.Count > 0)
            {
                this.LanguageSelectionDropdown.captionImage.sprite = OptionsManager.OptionsManagerDef.Languages[selectedIndex].Icon;
                this.LanguageSelectionDropdown.captionImage.enabled = true;
            }
        }

        /// <summary>
        /// The key is used directly when I2 already knows it as a language. Otherwise it is treated
        /// as a language code and converted to a name. An empty conversion result only logs an
        /// error.
        /// </summary>
        private void OnLanguageChanged(int index)
        {
            string languageKey = OptionsManager.OptionsManagerDef.Languages[index].Key;
            string languageName = languageKey;
            if (!LocalizationManager.HasLanguage(languageKey, true, true, true))
            {
                languageName = LocalizationManager.GetLanguageFromCode(languageKey, true);
                if (string.IsNullOrWhiteSpace(languageName))
                {
                    Debug.LogError("language " + languageKey + " not supported!");
                }
            }
            LocalizationManager.CurrentLanguage = languageName;
        }

        private void OnShowGamepadSchemeButtonClicked()
        {
            this.GamepadMapping.gameObject.SetActive(true);
            this.BackButton.gameObject.SetActive(true);
        }

        private void OnShowKeyboardMouseSchemeButtonClicked()
        {
            this.KeyboardMouseMapping.gameObject.SetActive(true);
            this.BackButton.gameObject.SetActive(true);
        }

        private void OnSubtitlesEnabledToggle(bool newValue)
        {
            OptionsManager.OptionsComponent.Options.Set(this.SubtitlesEnabledOption, newValue);
        }

        /// <summary>
        /// The panel itself stays active; only the mapping panels and the back button are hidden.
        /// </summary>
        private void OnBackButtonClicked()
        {
            this.gameObject.SetActive(true);
            this.HideMappingPanels();
        }

        public Toggle GamepadEnabledToggle;

        public GamepadControlSchemeMappingController GamepadMapping;

        public KeyboardMouseControlSchemeMappingController KeyboardMouseMapping;

        public PhoenixGeneralButton GeoscapeMappingButton;

        public GamepadControlSchemeKeysDef GeoscapeControlsDef;

        public PhoenixGeneralButton TacticalMappingButton;

        public GamepadControlSchemeKeysDef TacticalControlsDef;

        public Dropdown LanguageSelectionDropdown;

        public VerticalScrollRectScroller Scroller;

        public Toggle SubtitlesEnabledToggle;

        private OptionsManager _optionsManager;

        public KeyboardMouseControlSchemeKeysDef KeyboardMouseBindings;

        /// <summary>
        /// This is the options-store key for the subtitle flag. Init reads it and
        /// OnSubtitlesEnabledToggle writes it.
        /// </summary>
        public string SubtitlesEnabledOption = "SubtitlesEnabled";

        public PhoenixGeneralButton ShowGamepadSchemeButton;

        public PhoenixGeneralButton ShowKeyboardMouseButton;

        public PhoenixGeneralButton BackButton;

        private InputController _inputController;

        /// <summary>
        /// Only Init(bool, bool) sets this. A direct call to the parameterless Init reuses the last
        /// stored value, which is false before any call.
        /// </summary>
        private bool _isLanguageChangeAllowed;
    }
}
