/*
 * Shows the credits scroll and clears the stack to the main menu when the scroll finishes.
 */
using Base.UI;
using Base.UI.MessageBox;
using PhoenixPoint.Common.View.ViewModules;

namespace PhoenixPoint.Home.View.ViewStates;

public class UIStateCreditsHome : HomeScreenViewState
{
    private UIModuleCredits _creditsModule => Context.View.CommonModules.CreditsModule;

    protected override void EnterState()
    {
        Context.View.MainUILayer.SetActiveState("HomeCredits");
        Context.View.SetInputState("Menu");
        UnityEngine.Debug.Log("HomeScreen UI State: Credits");
        // Subscribed before Restart so the finish event is caught; ExitState unsubscribes so
        // leaving early does not trigger the switch.
        _creditsModule.OnScrollFinished += CreditsModule_OnScrollFinished;
        _creditsModule.Restart();
    }

    protected override void ExitState()
    {
        _creditsModule.OnScrollFinished -= CreditsModule_OnScrollFinished;
    }

    private void CreditsModule_OnScrollFinished()
    {
        SwitchToState(new UIStateMainMenu(), StateStackAction.ClearStackAndPush);
    }
}
