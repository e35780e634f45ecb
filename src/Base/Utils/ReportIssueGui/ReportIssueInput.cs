/*
 * Toggles the report window with F12. It also blocks game and console input while the window is
 * visible. A static console command opens the window too.
 */
using UnityEngine;

namespace Base.Utils.ReportIssueGui {

public class ReportIssueInput : MonoBehaviour {

    private ReportIssueWindow _window;
    private Base.Input.InputController _input;
    private bool _prevVisible;

    public void Awake() {
        _window = GetComponentInChildren<ReportIssueWindow>();
        // Null when no game object exists. Update then skips input blocking but still handles F12.
        _input = Base.Core.GameUtl.Game()?.GetComponent<Base.Input.InputController>();
    }

    private void Update() {
        // This runs only when visibility changes, so every Inc call is matched by exactly one Dec
        // call.
        if (_input != null && _prevVisible != _window.Visible) {
            if (_window.Visible) {
                _input.IncDisableHandlersCalling();
                Base.Utils.GameConsole.GameConsoleInput.Instance.EnableInput(false);
            } else {
                _input.DecDisableHandlersCalling();
                Base.Utils.GameConsole.GameConsoleInput.Instance.EnableInput(true);
            }
            _prevVisible = _window.Visible;
        }

        if (UnityEngine.Input.GetKeyDown(KeyCode.F12)) {
            _window.ToggleVisibility();
            var v = _window.Visible;
        }
    }

    [Base.Utils.GameConsole.ConsoleCommand(Command = "open_report_window", Description = "Opens the F12 report issue window")]
    public static void OpenWithConsole(Base.Utils.GameConsole.IConsole console) {
        // Calls ToggleState(false) on the cheats UI, if one is found, before toggling the report
        // window.
        UnityTools.AnvilCheats.AnvilCheatsUI.Find()?.ToggleState(false);
        // Finds any report window in the scene, so it works without a ReportIssueInput instance.
        var window = FindObjectOfType<ReportIssueWindow>();
        if (window == null) {
            console.WriteLine($"Failed to find an instance of ReportIssueWindow");
            return;
        }

        window.ToggleVisibility();
    }
}

}
