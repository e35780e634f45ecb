/*
 * Ties a single persistent report window to the game's log, the main camera and an asynchronous
 * uploader. Create must run first. It builds the window, its input handler and the optional
 * screenshot editor under one root, and it wraps Unity's log handler. Opening the window resets
 * the form and starts a screenshot coroutine. Send packs the form and attachments and starts the
 * upload; its status callbacks are queued and applied on the main thread in Update.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Base.Build;
using Base.Core;
using Base.Utils.Web;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Base.Utils.ReportIssueGui {

/// <summary>
/// The window for reporting an issue, opened with F12 through ReportIssueInput. One is created
/// with the game and kept across levels. It keeps the log from its creation on, takes a screenshot
/// when it opens (editable in the EditScreenshotWindow), and sends a ticket with its summary and
/// description, the log, the scene's ReportIssueData and the screenshot through IssueUploader.
/// </summary>
public class ReportIssueWindow : MonoBehaviour {

    private const string EditScreenshotWindowResource = "ReportIssue/EditScreenshotWindow";

    /// <summary>
    /// OnDestroy clears this only when it is this component, so after destruction Get returns null
    /// and Create builds a new window.
    /// </summary>
    private static ReportIssueWindow _instance;

    /// <summary>
    /// These are public, so Unity serializes them; they are passed to CreateIssueAsync as the
    /// project and issue type.
    /// </summary>
    public string Project = "GAME";
    public string IssueType = "Bug";

    private readonly StringBuilder _log = new StringBuilder();
    private readonly ConcurrentQueue<string> _statusChanges = new ConcurrentQueue<string>();
    private EditScreenshotWindow _screenshotWindow;
    private Texture2D _screenshot;
    /// <summary>
    /// A copy of _screenshot that the editor draws on and that Send encodes. The untouched original
    /// goes to the editor alongside it.
    /// </summary>
    private Texture2D _editableScreenshot;
    private IssueUploader _uploader;
    private string _summary = string.Empty;
    private string _description = string.Empty;
    private string _status = string.Empty;
    private bool _attachLog = true;
    private bool _attachData = true;
    private bool _attachScreenshot = true;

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
        // The previous handler is wrapped, not replaced, so log output still reaches it. Only
        // lines logged from here on are captured, and the early return above keeps the handler
        // from being wrapped twice.
        Debug.unityLogger.logHandler = new LogKeeper(Debug.unityLogger.logHandler, _instance._log);
        var editScreenshotPrefab = Resources.Load<GameObject>(EditScreenshotWindowResource);
        if (editScreenshotPrefab != null) {
            _instance._screenshotWindow = Instantiate(editScreenshotPrefab, root.transform).GetComponent<EditScreenshotWindow>();
            _instance._screenshotWindow.Visible = false;
        }
        return _instance;
    }

    public static ReportIssueWindow Get() {
        return _instance;
    }

    public void ToggleVisibility() {
        Visible = !Visible;
        if (Visible) {
            // Opening clears the form and the uploader, so Send shows again after an earlier send.
            // The attach toggles keep their values.
            _summary = _description = _status = string.Empty;
            _uploader = null;
            StartCoroutine(TakeScreenshot());
        } else if (_screenshotWindow != null) {
            _screenshotWindow.Visible = false;
        }
    }

    private IEnumerator TakeScreenshot() {
        // Both are cleared first, so the Edit button and the screenshot attachment stay hidden
        // until the new capture is done. With no main camera they stay hidden.
        _screenshot = _editableScreenshot = null;
        Camera camera = Camera.main;
        if (camera == null) {
            yield break;
        }
        ScreenshotCreator creator = camera.gameObject.AddComponent<ScreenshotCreator>();
        // Polls once per frame until the creator has a texture, then removes the component.
        while (creator.Screenshot == null) {
            yield return null;
        }
        _screenshot = creator.Screenshot;
        Destroy(creator);
        _editableScreenshot = new Texture2D(_screenshot.width, _screenshot.height, TextureFormat.RGBA32, false);
        Graphics.CopyTexture(_screenshot, _editableScreenshot);
    }

    /// <summary>
    /// The editor measures its image under its canvas, so it gets the screenshot once it is shown.
    /// </summary>
    private void EditScreenshot() {
        _screenshotWindow.Visible = true;
        // Textures are handed over only for a new screenshot, so reopening the editor keeps
        // earlier edits.
        if (_screenshotWindow.ScreenshotTexture != _editableScreenshot) {
            _screenshotWindow.OriginalScreenshotTexture = _screenshot;
            _screenshotWindow.ScreenshotTexture = _editableScreenshot;
        }
    }

    private void Update() {
        // Drains every queued status each frame. Each one is logged, so it also lands in _log, and
        // the last one is what gets shown.
        while (_statusChanges.TryDequeue(out string status)) {
            _status = status;
            Debug.Log("Report issue: " + status);
        }
    }

    private void OnGUI() {
        if (!Visible) {
            return;
        }
        // A 600 by 500 box, centred horizontally and 100 pixels from the top. On a 1920-wide
        // screen it starts at x 660.
        GUILayout.BeginArea(new Rect(Screen.width / 2 - 300, 100, 600, 500), "Report issue", "Window");
        GUI.SetNextControlName("Summary");
        _summary = GUILayout.TextField(_summary);
        GUI.SetNextControlName("Description");
        _description = GUILayout.TextArea(_description, GUILayout.Height(200));
        _attachLog = GUILayout.Toggle(_attachLog, "Attach log");
        _attachData = GUILayout.Toggle(_attachData, "Attach scene data");
        _attachScreenshot = GUILayout.Toggle(_attachScreenshot, "Attach screenshot");
        if (_screenshotWindow != null && _screenshot != null && GUILayout.Button("Edit screenshot")) {
            EditScreenshot();
        }
        GUILayout.BeginHorizontal();
        // Once an upload has started, the Send button is gone and Cancel reads Close, so each
        // opening sends at most once.
        if (_uploader == null && GUILayout.Button("Send")) {
            Send();
        }
        if (GUILayout.Button(_uploader == null ? "Cancel" : "Close")) {
            ToggleVisibility();
        }
        GUILayout.EndHorizontal();
        GUILayout.Label(_status);
        GUILayout.EndArea();
    }

    private void Send() {
        var fields = new Dictionary<string, object> {
            ["Summary"] = _summary,
            ["Description"] = _description,
            ["Environment"] = $"{RuntimeBuildInfo.Version} {RuntimeBuildInfo.Platform}, scene {SceneManager.GetActiveScene().name}"
        };
        var files = new List<IssueUploader.UploadFile>();
        if (_attachLog) {
            // Takes a snapshot of the log under the same lock that LogKeeper appends with.
            lock (_log) {
                files.Add(new IssueUploader.UploadFile { Name = "log.txt", ContentType = "text/plain", Data = Encoding.UTF8.GetBytes(_log.ToString()), SuffixIssueId = true, UploadPriority = 3 });
            }
        }
        if (_attachData) {
            byte[] data = ReportIssueData.Serialize(CollectData());
            // A null result from Serialize leaves the scene data out.
            if (data != null) {
                files.Add(new IssueUploader.UploadFile { Name = "issue_data." + ReportIssueData.FILE_EXTENSION, ContentType = "application/octet-stream", Data = data, SuffixIssueId = true, UploadPriority = 2 });
            }
        }
        if (_attachScreenshot && _editableScreenshot != null) {
            // Uploads the edited copy. Without a finished screenshot nothing is attached, even
            // when the toggle is on.
            files.Add(new IssueUploader.UploadFile { Name = "screenshot.png", ContentType = "image/png", Data = _editableScreenshot.EncodeToPNG(), SuffixIssueId = true, UploadPriority = 1 });
        }
        _uploader = new IssueUploader();
        // The callback only enqueues text, which Update applies on the main thread. When there is
        // an issue id, the text adds the id and its address from GetIssueUrl.
        _uploader.OnUploadStatusChanged += (status, exception, final, issueId) =>
            _statusChanges.Enqueue(issueId != null ? $"{status}: {issueId} {JiraWebApi.GetIssueUrl((string) issueId)}" : status);
        _uploader.CreateIssueAsync(JiraFieldValues.JiraCustomerAuth, Project, IssueType, fields, files);
    }

    private static ReportIssueData CollectData() {
        // The scene path is always set. The camera pose is set only when there is a main camera,
        // and the map plot data only when the current level has a TacticalLevelController.
        var data = new ReportIssueData { ScenePath = SceneManager.GetActiveScene().path };
        Camera camera = Camera.main;
        if (camera != null) {
            data.CameraPosition = camera.transform.position;
            data.CameraRotation = camera.transform.rotation;
        }
        TacticalLevelController tactical = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
        if (tactical != null) {
            data.IsTactical = true;
            data.MapPlotInstanceData = tactical.TacticalGameParams.MapPlotInstanceData;
            data.MapPlotGenerationData = tactical.TacticalGameParams.MapPlotGenerationData;
        }
        return data;
    }

    private void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }

    /// <summary>
    /// Passes every log line on and keeps a copy for the report.
    /// </summary>
    private class LogKeeper : ILogHandler {
        private readonly ILogHandler _next;
        private readonly StringBuilder _log;

        public LogKeeper(ILogHandler next, StringBuilder log) {
            _next = next;
            _log = log;
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args) {
            lock (_log) {
                // Without arguments the format is kept as is, so a message with literal braces
                // never reaches string.Format, which would throw on them.
                _log.AppendLine(args == null || args.Length == 0 ? format : string.Format(format, args));
            }
            // Appends before forwarding. Only the text is kept, not the log type or the context.
            _next.LogFormat(logType, context, format, args);
        }

        public void LogException(System.Exception exception, Object context) {
            lock (_log) {
                _log.AppendLine(exception.ToString());
            }
            _next.LogException(exception, context);
        }
    }
}

}
