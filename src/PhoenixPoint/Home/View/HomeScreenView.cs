/*
 * Drives the home-screen menu through a stack of states that all share one context. InitView
 * builds that context, finds the UI module instances and caches the root canvases that hold UI
 * modules, then creates the state stack last. States call back into the view to switch state, bind
 * their fields, and store the license and telemetry choices in options. Each frame Update ticks
 * the stack only while the context exists and the stack is non-empty. CleanupView clears the stack
 * and drops the context, after which Update does nothing.
 */
using System;
using System.Collections.Generic;
using Base.Cameras;
using Base.Core;
using Base.Input;
using Base.Levels;
using Base.Platforms;
using Base.Serialization;
using Base.UI;
using Base.UI.MessageBox;
using Base.UI.VideoPlayback;
using Base.Utils;
using Base.View;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Home.View.ViewStates;
using ValneTix.ConsoleCursors;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PhoenixPoint.Home.View;

public class HomeScreenView : GameView
{
    private HomeScreenViewContext _context;

    /// <summary>
    /// Created at the end of InitView, so every SwitchToState call below needs InitView to have run
    /// first.
    /// </summary>
    private StateStack<HomeScreenViewContext> _statesStack;

    /// <summary>
    /// Filled once in InitView with root canvases that contain a UIModuleBehavior; BindFields
    /// searches only these, so canvases created later are not bound.
    /// </summary>
    private IList<Canvas> _topLevelCanvasesCache;

    [HideInInspector]
    public CommonModulesData CommonModules;

    [HideInInspector]
    public HomeScreenModulesData HomeScreenModules;

    public CameraManager Manager;

    public GlobalUIStringsDef GlobalUIStrings;

    /// <summary>
    /// Read from the menu level params in InitView; UIStateInitial reads it and sets it back to
    /// None after showing the sign-out message.
    /// </summary>
    public MenuEnterReason MenuEnterReason;

    public VideoPlaybackSourceDef IntroCinematicDef;

    private FreeCursorController _freeCursorController;

    public UserData LoggedUserData { get; private set; }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void InitView()
    {
        base.InitView();
        GlobalUIStrings = GameUtl.GameComponent<SharedData>().GlobalUIStrings;
        MenuLevelController levelController = GetComponent<MenuLevelController>();
        MenuLevelParams menuLevelParams = levelController.GetComponent<Level>().LevelParams as MenuLevelParams;
        // If LevelParams is not a MenuLevelParams the cast gives null, and GetValueOrDefault then
        // yields the enum's zero value.
        MenuEnterReason = (menuLevelParams?.EnterReason).GetValueOrDefault();
        _context = new HomeScreenViewContext
        {
            Input = GameUtl.Game().GetComponent<InputController>(),
            View = this,
            Level = levelController,
            CameraManager = CameraManager
        };
        GameObject commonModulesInstance = MainUILayerDef.CommonModulesUsed.GetIngameInstance(false);
        CommonModules = commonModulesInstance.GetComponent<CommonModulesData>();
        GameObject homeScreenModulesInstance = MainUILayerDef.HomeScreenModulesUsed.GetIngameInstance(false);
        HomeScreenModules = homeScreenModulesInstance.GetComponent<HomeScreenModulesData>();
        _topLevelCanvasesCache = new List<Canvas>();
        Canvas[] canvases = UnityEngine.Object.FindObjectsOfType<Canvas>();
        foreach (Canvas canvas in canvases)
        {
            // Nested canvases are skipped, and so are root canvases with no UI module anywhere
            // below them.
            if (canvas.isRootCanvas && canvas.GetComponentInChildren<UIModuleBehavior>() != null)
            {
                _topLevelCanvasesCache.Add(canvas);
            }
        }
        // Keeps an existing controller, so calling InitView again does not fetch a new one.
        if (_freeCursorController == null)
        {
            _freeCursorController = GameUtl.GetFreeCursorController();
        }
        // The free cursor is turned on only when the current input type is Joystick.
        _freeCursorController.SetFreeCursorActive(_context.Input.InputType == InputType.Joystick);
        _statesStack = new StateStack<HomeScreenViewContext>(_context);
    }

    protected override void CleanupView()
    {
        base.CleanupView();
        // Update checks _context for null, so once it is cleared the emptied stack is no longer
        // ticked.
        _statesStack.Clear();
        _context = null;
    }

    public bool IsCursorOverGui()
    {
        return EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Each state calls this once, on its first push, and its fields are bound against every cached
    /// canvas in turn.
    /// </summary>
    public void BindFields(HomeScreenViewState viewState)
    {
        foreach (Canvas canvas in _topLevelCanvasesCache)
        {
            Binder.BindFields(viewState, canvas.gameObject);
        }
    }

    /// <summary>
    /// Empties the whole stack and pushes UIStateInitial, which runs the startup checks again
    /// before it reaches the main menu.
    /// </summary>
    public void ResetViewState()
    {
        _statesStack.SwitchToState(new UIStateInitial(), StateStackAction.ClearStackAndPush);
    }

    /// <summary>
    /// Pushes on top, so the state underneath stays on the stack and can be returned to.
    /// </summary>
    public override void SwitchToSystemUIState()
    {
        _statesStack.SwitchToState(new UIStateSystemCanvas(), StateStackAction.PushOnTop);
    }

    /// <summary>
    /// Clears the stack. When a callback is given, the cutscene state calls it on cancel or on
    /// playback stop instead of resetting to the initial state.
    /// </summary>
    public void ToCutsceneState(VideoPlaybackSourceDef cutsceneDef, Action endOfCutsceneCallback = null)
    {
        _statesStack.SwitchToState(new UIStateHomeScreenCutscene(cutsceneDef, endOfCutsceneCallback), StateStackAction.ClearStackAndPush);
    }

    public void SetLicenseAgreementSetting(bool isLicenseAccepted)
    {
        // Stores the module's license version rather than a flag. UIStateInitial prompts again
        // whenever the stored value is lower; for example, stored 2 with LicenseVersion 3 shows
        // the agreement again.
        if (isLicenseAccepted)
        {
            OptionsComponent optionsComponent = GameUtl.GameComponent<OptionsComponent>();
            int licenseVersion = HomeScreenModules.LicenseAgreementModule.LicenseVersion;
            optionsComponent.Options.Set("LicenseAccepted", licenseVersion);
        }
        // Declining asks the game to finish the level and quit, and ResetViewState still runs
        // after that.
        if (!isLicenseAccepted)
        {
            Debug.Log("License is not accepted: Quitting application!");
            GameUtl.GameComponent<PhoenixGame>().FinishLevelAndQuitGame();
        }
        ResetViewState();
    }

    public void SetTelemetryInformationSetting(bool isTelemetryAccepted)
    {
        OptionsComponent optionsComponent = GameUtl.GameComponent<OptionsComponent>();
        // Either answer writes 0 or 1. UIStateInitial only prompts while the value is below 0, and
        // a missing value reads as -1, so any stored answer ends the prompt.
        if (isTelemetryAccepted)
        {
            Debug.Log("Telemetry information is accepted!");
            optionsComponent.Options.Set("TelemetryInformationAccepted", 1);
        }
        else
        {
            Debug.Log("Telemetry information is not accepted!");
            optionsComponent.Options.Set("TelemetryInformationAccepted", 0);
        }
        ResetViewState();
    }

    public void ForceJoystickCursorToPosition(UINavigationalElementsHolder navigationHolder, bool selectFirstElement)
    {
        if (selectFirstElement)
        {
            // The flag picks the holder's first selectable; otherwise the last selectable is used.
            _freeCursorController.ForceCursorPosition(navigationHolder.GetFirstSelectable());
        }
        else
        {
            _freeCursorController.ForceCursorPosition(navigationHolder.GetLastSelectable());
        }
    }

    public void SetUserData(UserData data)
    {
        LoggedUserData = data;
    }

    public void QuickLoadGame()
    {
        // Nothing happens when the save manager reports that quick load is not possible.
        if (GameUtl.GameComponent<PhoenixGame>().SaveManager.CanQuickLoad())
        {
            _statesStack.SwitchToState(new UIStateHomeQuickLoad(LoadGameCrt()), StateStackAction.PushOnTop);
        }
    }

    /// <summary>
    /// An iterator body does not run until it is enumerated, so the load starts only when
    /// UIStateHomeQuickLoad runs this enumerator.
    /// </summary>
    private IEnumerator<NextUpdate> LoadGameCrt()
    {
        PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
        yield return phoenixGame.Timing.Call(phoenixGame.SaveManager.QuickLoad(false));
    }

    private void Update()
    {
        // This guard stops ticking before InitView, after CleanupView and while no state is on the
        // stack.
        if (!(_context == null) && _statesStack != null && !_statesStack.IsEmpty)
        {
            _statesStack.Update();
        }
    }
}
