/*
 * Lets the player edit video settings (resolution, screen mode, target display and vertical sync)
 * as a set of working options held in _currentOptions. Init reads the starting values from the
 * options manager and, on PC platforms, builds the arrow pickers from the resolutions and displays
 * Unity reports. Each picker or toggle callback updates _currentOptions, refreshes its label and
 * calls the _onChanged callback so the host menu can react. HasChanges compares the working
 * options with the manager's, and Apply writes them back. Init(bool, Action) should run first,
 * because every change handler calls _onChanged without checking it for null.
 */
using Base.Input;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.View.ViewControllers;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleVideoOptionsPanel : MonoBehaviour, Base.UI.ISubmenu
    {
        public ArrowPickerController ResolutionPicker;

        public ArrowPickerController ScreenModePicker;

        public ArrowPickerController SelectedDisplayPicker;

        public Toggle VerticalSyncToggle;

        public Base.UI.LocalizedTextBind FullScreenMode;

        public Base.UI.LocalizedTextBind WindowedMode;

        public Base.UI.LocalizedTextBind FullScreenWindowedMode;

        public Base.UI.LocalizedTextBind ChooseDisplay;

        public Common.View.ViewControllers.VerticalScrollRectScroller Scroller;

        public OptionsManager.VideoOptions _currentOptions;

        private OptionsManager _optionsManager;

        /// <summary>
        /// Looks up the manager once through GameUtl and caches it, so later reads reuse the stored
        /// reference.
        /// </summary>
        private OptionsManager OptionsManager
        {
            get
            {
                if (_optionsManager == null)
                {
                    return _optionsManager = Base.Core.GameUtl.GameComponent<OptionsManager>();
                }
                return _optionsManager;
            }
        }
        public OptionsManager.VideoOptions CurrentOptions
        {
            get
            {
                return _currentOptions;
            }
        }

        /// <summary>
        /// Stores the change callback before Init() registers the listeners that invoke it.
        /// </summary>
        public void Init(bool setActive, Action onChanged)
        {
            gameObject.SetActive(setActive);
            _onChanged = onChanged;
            Init();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private Resolution[] _resolutions;
        private Display[] _displays;
        private Action _onChanged;

        public void Init()
        {
            // All later picker setup reads and writes _currentOptions, so it must be loaded before
            // the pickers are built.
            _currentOptions = OptionsManager.CurrentVideoOptions;

            // The resolution, screen mode and display pickers are built only when the platform
            // reports the PC options.
            if (OptionsManager.OptionsComponent.Platform.GetPlatformData().GetAvailableOptions() == Base.Platforms.PlatformData.AvailableOptions.PC_Options)
            {
                InitResolutionPicker();
                InitScreenModePicker();
                InitSelectedDisplayPicker();
            }
            else
            {
                ResolutionPicker.gameObject.SetActive(false);
                ScreenModePicker.gameObject.SetActive(false);
            }
            VerticalSyncToggle.isOn = OptionsManager.CurrentVideoOptions.VSync;
            VerticalSyncToggle.onValueChanged.AddListener(OnVSyncEnableToggle);

            // The scroller takes the game's InputController.
            Scroller.Init(Base.Core.GameUtl.GameComponent<InputController>());
        }

        public void Deinit()
        {
            ResolutionPicker.Deinit();
            ScreenModePicker.Deinit();

            VerticalSyncToggle.onValueChanged.RemoveListener(OnVSyncEnableToggle);
        }

        /// <summary>
        /// Relies on the VideoOptions Equals implementation, so any field it compares counts as a
        /// change.
        /// </summary>
        public bool HasChanges()
        {
            return !CurrentOptions.Equals(OptionsManager.CurrentVideoOptions);
        }

        public void Apply()
        {
            // This check must run before the assignment below, since afterwards both sides hold
            // the same display and the restart notice would never appear. The message box callback
            // ignores the result.
            if (OptionsManager.CurrentVideoOptions.SelectedDisplay != _currentOptions.SelectedDisplay)
            {
                Base.UI.LocalizedTextBind restartNeeded = OptionsManager.OptionsManagerDef.RestartNeeded;
                Base.Core.GameUtl.GetMessageBox().ShowModal(restartNeeded.Localize(), Base.UI.MessageBox.MessageBoxIcon.Information, Base.UI.MessageBox.MessageBoxButtons.OK, (res) =>
                {
                }, this, Base.UI.MessageBox.MessageBox.DialogMode.DialogBox);
            }
            OptionsManager.CurrentVideoOptions = _currentOptions;

        }

        private void OnVSyncEnableToggle(bool newValue)
        {
            _currentOptions.VSync = newValue;
            _onChanged();
        }

        private void InitResolutionPicker()
        {
            ResolutionPicker.gameObject.SetActive(true);

            // A width or height of zero or less is replaced by the monitor's current resolution so
            // that the search below has something to match.
            if (_currentOptions.ScreenWidth <= 0 || _currentOptions.ScreenHeight <= 0)
            {
                _currentOptions.ScreenWidth = Screen.currentResolution.width;
                _currentOptions.ScreenHeight = Screen.currentResolution.height;
            }

            _resolutions = Screen.resolutions;
            var currentIndex = 0;
            var i = 0;
            // The loop does not stop at the first hit, so if a size appears more than once the
            // last matching index wins. If nothing matches, the picker starts at index 0. For
            // example, 1920x1080 at position 5 of Screen.resolutions selects index 5.
            foreach (var resolution in _resolutions)
            {
                if (_currentOptions.ScreenWidth == resolution.width && _currentOptions.ScreenHeight == resolution.height)
                {
                    currentIndex = i;
                }
                ++i;
            }

            ResolutionPicker.Init(_resolutions.Length, currentIndex, OnResolutionChanged);
            ResolutionPicker.CurrentItem.enabled = false;

            DisplayResollutionPicker(currentIndex);
        }

        private void OnResolutionChanged(int index)
        {
            // The label is set from the picker index, and the width and height stored come from
            // the same _resolutions entry, so the two stay in step.
            DisplayResollutionPicker(index);

            _currentOptions.ScreenWidth = _resolutions[index].width;
            _currentOptions.ScreenHeight = _resolutions[index].height;

            _onChanged();
        }

        private void DisplayResollutionPicker(int index)
        {
            // The label shows Unity's string form of the Resolution entry.
            ResolutionPicker.CurrentItem.GetComponent<Text>().text = _resolutions[index].ToString();
        }

        private void InitScreenModePicker()
        {
            ScreenModePicker.gameObject.SetActive(true);

            var currentIndex = 0;
            // The order 0 ExclusiveFullScreen, 1 Windowed, 2 FullScreenWindow must match
            // DisplayScreenMode and OnScreenModeChanged. Any other mode keeps index 0, so it is
            // shown and saved as exclusive full screen once the player changes it.
            switch (_currentOptions.Mode)
            {
                case UnityEngine.FullScreenMode.ExclusiveFullScreen:
                    currentIndex = 0;
                    break;
                case UnityEngine.FullScreenMode.Windowed:
                    currentIndex = 1;
                    break;
                case UnityEngine.FullScreenMode.FullScreenWindow:
                    currentIndex = 2;
                    break;
            }
            // The count of 3 matches the three cases handled in the switch above.
            ScreenModePicker.Init(3, currentIndex, OnScreenModeChanged);

            DisplayScreenMode(currentIndex);
        }

        private void DisplayScreenMode(int index)
        {
            switch (index)
            {
                case 0:
                    ScreenModePicker.CurrentItem.SetTerm(FullScreenMode.LocalizationKey);
                    break;
                case 1:
                    ScreenModePicker.CurrentItem.SetTerm(WindowedMode.LocalizationKey);
                    break;
                case 2:
                    ScreenModePicker.CurrentItem.SetTerm(FullScreenWindowedMode.LocalizationKey);
                    break;
            }
        }

        private void OnScreenModeChanged(int index)
        {
            DisplayScreenMode(index);

            switch (index)
            {
                case 0:
                    _currentOptions.Mode = UnityEngine.FullScreenMode.ExclusiveFullScreen;
                    break;
                case 1:
                    _currentOptions.Mode = UnityEngine.FullScreenMode.Windowed;
                    break;
                case 2:
                    _currentOptions.Mode = UnityEngine.FullScreenMode.FullScreenWindow;
                    break;
            }
            _onChanged();
        }

        private void InitSelectedDisplayPicker()
        {
            SelectedDisplayPicker.gameObject.SetActive(true);
            _displays = Display.displays;
            // The stored display index is passed directly as the starting picker position.
            SelectedDisplayPicker.Init(_displays.Length, _currentOptions.SelectedDisplay, OnSelectedDisplayChanged);
            // With only one display there is nothing to choose, so the picker is disabled but
            // stays visible.
            if (_displays.Length == 1)
            {
                SelectedDisplayPicker.SetEnabled(false);
            }
            ResolutionPicker.CurrentItem.enabled = false;
            DisplaySelectedDisplayPicker(_currentOptions.SelectedDisplay);
        }

        private void OnSelectedDisplayChanged(int index)
        {
            // The field is assigned before the label refresh, because DisplaySelectedDisplayPicker
            // formats its text from _currentOptions.SelectedDisplay and not from its argument.
            _currentOptions.SelectedDisplay = index;
            DisplaySelectedDisplayPicker(index);
            _onChanged();
        }

        private void DisplaySelectedDisplayPicker(int index)
        {
            // The number is shown one-based, so display 0 appears as "1" in the localized format
            // string.
            var labelText = string.Format(ChooseDisplay.Localize(), (_currentOptions.SelectedDisplay + 1).ToString());
            SelectedDisplayPicker.CurrentItem.GetComponent<Text>().text = labelText;
        }
    }
}
