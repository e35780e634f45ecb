/*
 * Decides the first real menu state. Entering shows the waiting screen and starts a coroutine on
 * the level's timing. The coroutine handles any error or sign-out message, then sends the player
 * to login, the license agreement or the telemetry prompt as needed. If none is needed, it loads
 * the save list and opens the main menu. Each check ends the coroutine after clearing the stack
 * and pushing its state.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Platforms;
using Base.Serialization;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;

namespace PhoenixPoint.Home.View.ViewStates;

public class UIStateInitial : HomeScreenViewState
{
    public Timing Timing => Context.Level.Timing;

    protected override void EnterState()
    {
        Context.View.MainUILayer.SetActiveState("Waiting");
        Context.View.SetInputState("None");
        Timing.Start(DecideState());
    }

    private IEnumerator<NextUpdate> DecideState()
    {
        // This box is not awaited, and MenuEnterReason is not reset here, so the decision carries
        // on while it is open.
        if (Context.View.MenuEnterReason == MenuEnterReason.ErrorLoadingLevel)
        {
            GameUtl.GetMessageBox().ShowModal(Context.View.GlobalUIStrings.FailedLoadLevel.Localize(), MessageBoxIcon.Error, MessageBoxButtons.OK, delegate
            {
            }, this);
        }
        if (Context.View.MenuEnterReason == MenuEnterReason.UserSignedOut)
        {
            // Cleared before showing, so the sign-out message appears once; the coroutine then
            // waits for the box to close.
            Context.View.MenuEnterReason = MenuEnterReason.None;
            string messageText = Context.View.GlobalUIStrings.ReturnedToTitleScreen.Localize();
            yield return Timing.Current.Call(GameUtl.GetMessageBox().ShowModalCrt(messageText, MessageBoxIcon.Information, MessageBoxButtons.OK, null));
        }
        PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
        Platform platform = GameUtl.GameComponent<PlatformComponent>().Platform;
        if (platform.RequireUserManagement() && Context.View.LoggedUserData == null)
        {
            SwitchToState(new UIStateUserLogIn(platform), StateStackAction.ClearStackAndPush);
            yield break;
        }
        OptionsComponent optionsComponent = game.GetComponent<OptionsComponent>();
        int licenseVersion = Context.View.HomeScreenModules.LicenseAgreementModule.LicenseVersion;
        // Default 0 means any positive LicenseVersion prompts. Telemetry defaults to -1, which the
        // check below reads as never answered.
        int currentLicenseAccepted = optionsComponent.Options.Get("LicenseAccepted", 0);
        int currentTelemetryInformationAccepted = optionsComponent.Options.Get("TelemetryInformationAccepted", -1);
        if (currentLicenseAccepted < licenseVersion)
        {
            SwitchToState(new UIStateLicenseAgreement(), StateStackAction.ClearStackAndPush);
            yield break;
        }
        if (currentTelemetryInformationAccepted < 0)
        {
            SwitchToState(new UIStateTelemetryInformation(), StateStackAction.ClearStackAndPush);
            yield break;
        }
        // Tries the list without screenshots first, and waits for the full GetSavegames only when
        // that list is empty.
        ByRef<List<SavegameMetaData>> savesByRef = new ByRef<List<SavegameMetaData>>(null);
        GameUtl.GameComponent<PhoenixGame>().SaveManager.GetSavesNoScreenshots(savesByRef);
        bool any = savesByRef.Value.Any();
        if (!any)
        {
            yield return Timing.Current.Call(game.SaveManager.GetSavegames(savesByRef));
        }
        SwitchToState(new UIStateMainMenu(), StateStackAction.ClearStackAndPush);
    }
}
