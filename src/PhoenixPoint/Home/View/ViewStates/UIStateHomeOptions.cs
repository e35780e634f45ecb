/*
 * Shows the pause-screen module's options submenu on the home screen. The submenu is set up on
 * each enter with a back callback, and its scrollers get the input controller. ExitState hides it
 * and de-initialises it. This pairs every Init with a DeInit.
 */
using Base.UI;
using PhoenixPoint.Common.View.ViewModules;

namespace PhoenixPoint.Home.View.ViewStates;

public class UIStateHomeOptions : HomeScreenViewState
{
    private UIModulePauseScreen _pauseScreenModule => _commonModules.PauseScreenModule;

    protected override void EnterState()
    {
        Context.View.MainUILayer.SetActiveState("Options");
        Context.View.SetInputState("Menu");
        UnityEngine.Debug.Log("HomeScreen UI State: Options");
        // Runs on every enter, not once per push, which matches the DeInit in ExitState.
        _pauseScreenModule.OptionsSubmenuModule.Init(delegate
        {
            SwitchToPreviousState();
        }, true);
        _pauseScreenModule.OptionsSubmenuModule.gameObject.SetActive(true);
        _pauseScreenModule.PausePanel.SetActive(false);
        // Only scrollers under the options submenu are set up, inactive ones included.
        foreach (Common.View.ViewControllers.VerticalScrollRectScroller item in new System.Collections.Generic.List<Common.View.ViewControllers.VerticalScrollRectScroller>(_pauseScreenModule.OptionsSubmenuModule.GetComponentsInChildren<Common.View.ViewControllers.VerticalScrollRectScroller>(includeInactive: true)))
        {
            item.Init(Context.Input);
        }
    }

    protected override void ExitState()
    {
        base.ExitState();
        _pauseScreenModule.OptionsSubmenuModule.gameObject.SetActive(false);
        _pauseScreenModule.OptionsSubmenuModule.DeInit();
    }
}
