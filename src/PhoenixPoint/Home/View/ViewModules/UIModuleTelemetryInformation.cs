/*
 * Holds the player's telemetry choice. SetSetting writes a value to both the field and the toggle,
 * and every change to the toggle, by the player or by SetSetting, is copied back into
 * TelemetryInformationSetting.
 */
using Base;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Home.View.ViewModules
{
    public class UIModuleTelemetryInformation : UIModuleBehavior
    {
        [LinkableUIAsset]
        public PhoenixGeneralButton OKButton;
        [LinkableUIAsset]
        public Toggle SettingButton;

        public bool TelemetryInformationSetting = false;

        void Awake()
        {
            SettingButton.onValueChanged.AddListener(OnSettingValueChanged);
        }
        
        public void SetSetting(bool currentSettingState)
        {
            TelemetryInformationSetting = currentSettingState;
            // Setting isOn to a different value raises onValueChanged, which writes the same value
            // to the field again.
            SettingButton.isOn = currentSettingState;
        }

        private void OnSettingValueChanged(bool settingValue)
        {
            TelemetryInformationSetting = settingValue;
        }
    }
}
