/*
 * Shows the pause-screen module's load-game panel on the home screen and hides the pause panel and
 * options submenu. Each push puts the load panel in load mode with a back callback to the previous
 * state and gives input to the module's scrollers. ExitState hides the panel again.
 */
using Base.UI;
using PhoenixPoint.Common.View.ViewModules;

namespace PhoenixPoint.Home.View.ViewStates;

public class UIStateHomeLoadGame : HomeScreenViewState
{
    private UIModulePauseScreen _pauseScreenModule => _commonModules.PauseScreenModule;

    protected override void EnterState()
    {
        Context.View.MainUILayer.SetActiveState("LoadGame");
        Context.View.SetInputState("Menu");
        _pauseScreenModule.LoadGameModule.gameObject.SetActive(true);
        _pauseScreenModule.PausePanel.SetActive(false);
        _pauseScreenModule.OptionsSubmenuModule.gameObject.SetActive(false);
    }

    protected override void PushState()
    {
        UnityEngine.Debug.Log("HomeScreen UI State: LoadGame");
        // The callback goes back one state, or resets to the initial state when none is below.
        _pauseScreenModule.LoadGameModule.InitLoadMode(delegate
        {
            SwitchToPreviousState();
        }, false);
        // Inactive scrollers are included, so scrollers in hidden parts of the module also get the
        // input controller.
        foreach (Common.View.ViewControllers.VerticalScrollRectScroller item in new System.Collections.Generic.List<Common.View.ViewControllers.VerticalScrollRectScroller>(_pauseScreenModule.GetComponentsInChildren<Common.View.ViewControllers.VerticalScrollRectScroller>(includeInactive: true)))
        {
            item.Init(Context.Input);
        }
    }

    protected override void ExitState()
    {
        base.ExitState();
        _pauseScreenModule.LoadGameModule.gameObject.SetActive(false);
    }
}
