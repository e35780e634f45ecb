/*
 * The console command toggle_test_module shows or hides this module's canvas. While it is shown,
 * the free cursor controller's settings are overridden with ControllerSettings. The instance that
 * ran Awake most recently is kept in a static field so the static methods can reach it.
 */
using System;
using Base.Core;
using Base.UI;
using Base.UI.FreeCursor;
using Base.Utils.GameConsole;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewModules;

[Serializable]
public class UIModuleTestControls : UIModuleBehavior
{
    public FreeCursorSettingsDef ControllerSettings;
    public Canvas Canvas;
    
    private static UIModuleTestControls _instance;
    
    private void Awake()
    {
        _instance = this;
    }
    private static bool TestModuleShown;

    [ConsoleCommand(
        Command = "toggle_test_module", Description = "shows or hides a screen with the nested prefabs")]
    public static void ToggleTestModule(IConsole console)
    {
        if (TestModuleShown)
        {
            HideTestModule();
        }
        else
        {
            ShowTestModule();
        }

        // The flag flips even when no instance exists, so it tracks the requested state rather
        // than what is visible.
        TestModuleShown = !TestModuleShown;
    }
    
    public static void ShowTestModule()
    {
        _instance?.gameObject.SetActive(true);
        // Showing activates both this object and the canvas, while hiding deactivates only the
        // canvas.
        _instance?.Canvas.gameObject.SetActive(true);
        // With no instance, the override is set to null.
        GameUtl.GetFreeCursorController().ControllerSettingsOverride = _instance?.ControllerSettings;
    }

    public static void HideTestModule()
    {
        _instance?.Canvas.gameObject.SetActive(false);
        GameUtl.GetFreeCursorController().ControllerSettingsOverride = null;
    }
}
