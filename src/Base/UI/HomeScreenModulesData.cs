/*
 * Serializable UIStateDataComp with references to home-screen UI modules, from the license
 * agreement to game settings; it has no logic, only fields set through serialization.
 */
using PhoenixPoint.Home.View.ViewModules;
using UnityEngine;

namespace Base.UI
{
    [System.Serializable]
    public sealed class HomeScreenModulesData : UIStateDataComp
    {
        public UIModuleLicenseAgreement LicenseAgreementModule;
        public UIModuleBuildRevision BuildRevisionModule;
        public UIModuleMainMenuButtons MainMenuButtonsModule;
        public UIModuleLoggedUser LoggedUserModule;
        public UIModuleGameSettings GameSettings;
        public UIModuleTelemetryInformation TelemetryInformationModule;
    }
}
