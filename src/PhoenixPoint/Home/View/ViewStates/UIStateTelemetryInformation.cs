/*
 * Shows the telemetry consent screen with a checkbox preset from the stored answer. Pressing OK
 * hands the checkbox value to the view; the OK handler is attached on entry and detached on exit.
 */
using Base.Core;
using Base.Input;
using Base.UI.MessageBox;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Home.View.ViewModules;

namespace PhoenixPoint.Home.View.ViewStates
{
    public class UIStateTelemetryInformation : HomeScreenViewState
    {

        private UIModuleTelemetryInformation _telemetryInformationModule => _homeScreenModules.TelemetryInformationModule;
        private UIModuleNavigation _navigationModule => _commonModules.NavigationModule;

        protected override bool ProcessBackToPreviousState => false;

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState(HomeScreenMainUILayerStates.TelemetryInformation);
            Context.View.SetInputState(HomeScreenInputStates.Menu);

            UnityEngine.Debug.Log("HomeScreen UI State: TelementryInformation");

            // -1 is the fallback when no answer is stored.
            int telemetryAnswer = GameUtl.GameComponent<OptionsComponent>().Options.Get("TelemetryInformationAccepted", -1);
            
            _telemetryInformationModule.OKButton.PointerClicked += OnOkButtonClicked;
            // A positive value means consent and 0 means refusal. With no stored answer the box
            // also starts checked, so only an explicit 0 starts it unchecked.
            if (telemetryAnswer > 0)
            {
                _telemetryInformationModule.SetSetting(true);
            }
            else if (telemetryAnswer == 0)
            {
                _telemetryInformationModule.SetSetting(false);
            }
            else
            {
                _telemetryInformationModule.SetSetting(true);
            }

            _navigationModule.SetVisibleButtons(NavigationButtons.ShowOptions);

            Context.CameraManager.Hint(Base.Cameras.CameraHint.SwitchCamera, "HomeScreenCamera");
        }

        protected override void ExitState()
        {
            _telemetryInformationModule.OKButton.PointerClicked -= OnOkButtonClicked;
        }

        private void OnOkButtonClicked()
        {
            // No state switch happens here; the view's setter receives the current checkbox value.
            Context.View.SetTelemetryInformationSetting(_telemetryInformationModule.TelemetryInformationSetting);
        }
    }
}
