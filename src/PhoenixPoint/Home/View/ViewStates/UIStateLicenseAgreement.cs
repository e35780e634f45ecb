/*
 * Gates the home screen on the license agreement. Back navigation and the select and cancel hooks
 * do nothing, so the agreement can only be left through the module's LicenseAccepted event. That
 * event is forwarded to the view, which stores the version and resets on accept, or quits on
 * decline. Only the options navigation button is shown, and the camera is switched to the
 * home-screen camera.
 */
using Base.Cameras;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Home.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Home.View.ViewStates;

public class UIStateLicenseAgreement : HomeScreenViewState
{
    protected override bool ProcessBackToPreviousState => false;

    private UIModuleLicenseAgreement _licenseAgreementModule => _homeScreenModules.LicenseAgreementModule;

    private UIModuleNavigation _navigationModule => _commonModules.NavigationModule;

    protected override void EnterState()
    {
        Context.View.MainUILayer.SetActiveState("LicenseAgreement");
        Context.View.SetInputState("Menu");
        Debug.Log("HomeScreen UI State: LicenseAgreement");
        _licenseAgreementModule.ShowLicenseAgreement(true, Context.Input);
        // Subscribed after showing the agreement and removed in ExitState, so a stale state never
        // receives the answer.
        _licenseAgreementModule.LicenseAccepted += OnLicenseAccepted;
        _navigationModule.SetVisibleButtons(NavigationButtons.ShowOptions);
        Context.CameraManager.Hint(CameraHint.SwitchCamera, "HomeScreenCamera");
    }

    protected override void ExitState()
    {
        _licenseAgreementModule.LicenseAccepted -= OnLicenseAccepted;
    }

    /// <summary>
    /// Returns false for every event.
    /// </summary>
    protected override bool OnInputEvent(InputEvent ev)
    {
        return false;
    }

    protected override void OnSelect()
    {
    }

    protected override void OnCancel()
    {
    }

    private void OnLicenseAccepted(bool isLicenseAccepted)
    {
        Context.View.SetLicenseAgreementSetting(isLicenseAccepted);
    }
}
