using UnityEngine;

namespace Base.Utils.ReportIssueGui {

/// <summary>
/// The window for reporting an issue, opened with F12 through ReportIssueInput. One is created
/// with the game and kept across levels.
/// </summary>
public class ReportIssueWindow : MonoBehaviour {

    private static ReportIssueWindow _instance;

    public bool Visible { get; private set; }

    public static ReportIssueWindow Create() {
        if (_instance != null) {
            return _instance;
        }
        var root = new GameObject("ReportIssue");
        DontDestroyOnLoad(root);
        var windowObject = new GameObject("ReportIssueWindow");
        windowObject.transform.SetParent(root.transform, false);
        _instance = windowObject.AddComponent<ReportIssueWindow>();
        root.AddComponent<ReportIssueInput>();
        return _instance;
    }

    public static ReportIssueWindow Get() {
        return _instance;
    }

    public void ToggleVisibility() {
        Visible = !Visible;
    }

    private void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }
}

}
