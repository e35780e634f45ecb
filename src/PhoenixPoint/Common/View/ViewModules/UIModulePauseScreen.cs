/*
 * Drives the in-game pause menu. Its buttons open save, load and options submenus in place of the
 * main pause panel, restart the level, or leave for the main menu or the desktop. Init stores the
 * level time and location name and starts a coroutine that captures a screenshot before the menu
 * appears; the screenshot is later handed to the save submenu. At most one submenu is tracked in
 * _visibleSubmenu. OnCancelInputHandler closes it and restores the pause panel, and only when no
 * submenu is open does the resume path invoke Close. Leaving and quitting run as coroutines on the
 * game's timing, so the save work finishes before the level ends.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Levels;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.ReportIssueGui;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModulePauseScreen : UIModuleBehavior
    {
        [Header("Linkable objects")] [LinkableUIAsset]
        public Button ResumeButton;

        [LinkableUIAsset]
        public Button RestartButton;

        [LinkableUIAsset]
        public Button SaveButton;

        [LinkableUIAsset]
        public Button LoadButton;

        [LinkableUIAsset]
        public Button OptionsButton;

        [LinkableUIAsset]
        public Button ExitMMButton;

        [LinkableUIAsset]
        public Button ExitGameButton;

        [LinkableUIAsset]
        public UIModuleSaveGame SaveGameModule;

        [LinkableUIAsset]
        public UIModuleSaveGame LoadGameModule;

        [LinkableUIAsset]
        public UIModuleOptionsSubmenu OptionsSubmenuModule;

        [Header("Other")]
        public LocalizedTextBind NoRestartMessage;

        public System.Action Close;

        /// <summary>
        /// Holds the transform of the submenu currently open, or null while the main pause panel is
        /// showing.
        /// </summary>
        private Transform _visibleSubmenu;

        private UnityDateTime _levelTime;

        private string _locationName;

        /// <summary>
        /// Base64 text of a PNG screenshot scaled to 640 by 360, produced in ShowModule and passed
        /// to the save submenu.
        /// </summary>
        private string _screenshotData;

        public bool IsVisible
        {
            get
            {
                // Visible means the CanvasGroup alpha is exactly 1; any other alpha counts as
                // hidden.
                if (this.GetComponent<CanvasGroup>().alpha != 1.0)
                    return false;
                return true;
            }
        }

        public GameObject PausePanel
        {
            get
            {
                // The pause panel is taken as the parent object of the Save button, so the buttons
                // must stay grouped under that panel in the hierarchy.
                return this.SaveButton.transform.parent.gameObject;
            }
        }

        private void Awake()
        {
            this.ResumeButton.onClick.AddListener((UnityEngine.Events.UnityAction)(() => this.OnExitEvent()));
            this.RestartButton.onClick.AddListener((UnityEngine.Events.UnityAction)(() => this.OnRestart()));
            this.SaveButton.onClick.AddListener((UnityEngine.Events.UnityAction)(() => this.OnSavePressed()));
            this.LoadButton.onClick.AddListener((UnityEngine.Events.UnityAction)(() => this.OnLoadPressed()));
            this.OptionsButton.onClick.AddListener((UnityEngine.Events.UnityAction)(() => this.OnOptionsPressed()));
            this.ExitMMButton.onClick.AddListener((UnityEngine.Events.UnityAction)(() => this.OnExitMMPressed()));
            this.ExitGameButton.onClick.AddListener((UnityEngine.Events.UnityAction)(() => this.OnQuitGamePressed()));
        }

        public void Init(Base.Input.InputController input, UnityDateTime levelTime, string locationName, Camera camera)
        {
            this._levelTime = levelTime;
            this._locationName = locationName;
            // The menu is not shown here; ShowModule runs over several frames on the game's timing
            // and activates the menu once the screenshot is ready.
            GameUtl.GameComponent<TimeSource>().Timing.Start(this.ShowModule(camera), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>)null);
        }

        public void DeInit()
        {
            this.OptionsSubmenuModule.DeInit();
        }

        private IEnumerator<NextUpdate> ShowModule(Camera camera)
        {
            UIModulePauseScreen uiModulePauseScreen = this;

            // Hide the submenus until they get opened
            uiModulePauseScreen.SaveGameModule.gameObject.SetActive(false);
            uiModulePauseScreen.LoadGameModule.gameObject.SetActive(false);
            uiModulePauseScreen.OptionsSubmenuModule.gameObject.SetActive(false);

            // The module stays inactive until the screenshot has been captured and encoded.
            uiModulePauseScreen.gameObject.SetActive(false);

            ScreenshotCreator screenshotCreator = camera.gameObject.AddComponent<ScreenshotCreator>();
            // ScreenshotCreator fills Screenshot on a later frame, so the coroutine polls once per
            // frame until it is non-null.
            while (screenshotCreator.Screenshot == null)
            {
                yield return NextUpdate.NextFrame;
            }
            Texture2D screenshot = screenshotCreator.Screenshot;
            // The capture is scaled to 640 by 360 before PNG encoding. The texture and the helper
            // component are then destroyed, since only the Base64 string is kept.
            TextureScaler.Scale(ref screenshot, 640, 360, false);
            byte[] bytes = screenshot.EncodeToPNG();
            uiModulePauseScreen._screenshotData = Convert.ToBase64String(bytes);
            UnityEngine.Object.Destroy(screenshot);
            UnityEngine.Object.Destroy(screenshotCreator);

            uiModulePauseScreen.gameObject.SetActive(true);
            uiModulePauseScreen.PausePanel.SetActive(true);
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            // Restart is offered only outside Ironman mode and only when the current game names a
            // non-blank restart save. Saving is hidden in Ironman mode. Save and load stay visible
            // but non-interactive while IsSaveLoadEnabled is false.
            uiModulePauseScreen.RestartButton.gameObject.SetActive(!phoenixGame.SaveManager.IsIronmanMode && !string.IsNullOrWhiteSpace(phoenixGame.SaveManager.CurrentGameDependency.CorrespondingRestartSave));
            uiModulePauseScreen.SaveButton.gameObject.SetActive(!phoenixGame.SaveManager.IsIronmanMode);
            uiModulePauseScreen.SaveButton.GetComponent<PhoenixGeneralButton>().SetInteractable(phoenixGame.SaveManager.IsSaveLoadEnabled);
            uiModulePauseScreen.LoadButton.GetComponent<PhoenixGeneralButton>().SetInteractable(phoenixGame.SaveManager.IsSaveLoadEnabled);

            // The options submenu's close action is OnExitEvent, so closing it returns to the
            // pause panel just as Cancel does; language changes are disallowed from this menu.
            uiModulePauseScreen.OptionsSubmenuModule.Init(new System.Action(uiModulePauseScreen.OnExitEvent), false);
        }

        private void OnRestart()
        {
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
            // FinishLevel with a RestartGameResult runs only when a restart save exists; otherwise
            // an error is logged and a modal message box is shown with an empty callback.
            if (game.SaveManager.HasRestartSave)
            {
                Debug.Log("UIModulePauseScreen: Restarting level");
                game.FinishLevel(new RestartGameResult());
            }
            else // should never happen
            {
                Debug.LogError("UIModulePauseScreen: there is no restart to load!!");
                GameUtl.GetMessageBox().ShowModal(NoRestartMessage.Localize(null), MessageBoxIcon.Error, MessageBoxButtons.OK,
                delegate (MessageBoxCallbackResult res)
                {
                }, this);
            }

            
        }

        private void OnExitEvent()
        {
            // Cancel first closes an open submenu; Close runs only when the main pause panel was
            // already showing.
            if (this.OnCancelInputHandler())
                return;
            Action close = this.Close;
            if (close == null)
                return;
            close();
        }

        public void OnLoadPressed()
        {
            this.LoadGameModule.gameObject.SetActive(true);
            // The load and save submenus also receive OnExitEvent as their exit action, which
            // returns to the pause panel.
            this.LoadGameModule.InitLoadMode(new Action(this.OnExitEvent), true);
            this._visibleSubmenu = this.LoadGameModule.transform;
            this.PausePanel.SetActive(false);
        }

        public void OnSavePressed()
        {
            this.SaveGameModule.gameObject.SetActive(true);
            this.SaveGameModule.InitSaveMode(new Action(this.OnExitEvent), this._levelTime, this._locationName, _screenshotData);
            this._visibleSubmenu = this.SaveGameModule.transform;
            this.PausePanel.SetActive(false);
        }

        public void OnOptionsPressed()
        {
            this.OptionsSubmenuModule.gameObject.SetActive(true);
            this._visibleSubmenu = this.OptionsSubmenuModule.transform;
            this.PausePanel.SetActive(false);
        }

        public void OnExitMMPressed()
        {
            // The flag lives on the game's save manager rather than on this menu, so it is set
            // back to true before the level is left.
            GameUtl.GameComponent<PhoenixGame>().SaveManager.IsSaveLoadEnabled = true;
            Debug.Log("UIModulePauseScreen: Exiting level");
            GameUtl.GameComponent<TimeSource>().Timing.Start(this.GoToMainMenuCrt(), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>)null);
        }

        public void OnQuitGamePressed()
        {
            Debug.Log("UIModulePauseScreen: Quitting application");
            GameUtl.GameComponent<TimeSource>().Timing.Start(this.QuitGameCrt(), (System.Func<IUpdateable, System.Exception, UpdateableExceptionAction>)null);
        }

        private void ShutdownLevel(Level level)
        {
            TacticalView tacticalView = level.GetComponent<TacticalView>();
            // Levels without a TacticalView are left as they are.
            if (tacticalView != null)
                tacticalView.ToBlankViewState();
        }

        public bool OnCancelInputHandler()
        {
            // Returns false when no submenu is open, which lets the caller handle cancel.
            // Otherwise it hides that submenu, clears the record and shows the pause panel again.
            if (!((UnityEngine.Object)this._visibleSubmenu != (UnityEngine.Object)null))
                return false;
            this._visibleSubmenu.gameObject.SetActive(false);
            this._visibleSubmenu = (Transform)null;
            this.PausePanel.SetActive(true);
            return true;
        }

        private IEnumerator<NextUpdate> GoToMainMenuCrt()
        {
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
            // The save manager's main-menu work is awaited through the game's timing before the
            // tactical view is blanked and the level is finished toward the lobby.
            yield return (NextUpdate)game.Timing.Call(game.SaveManager.OnGoingToMainMenu());
            this.ShutdownLevel(game.CurrentLevel);
            game.GetComponent<PhoenixGame>().FinishLevelAndGoToLobby(MenuEnterReason.None);            
        }

        private IEnumerator<NextUpdate> QuitGameCrt()
        {
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();

            // In Ironman mode with a valid current game id, an Ironman save is awaited first; in
            // every case the current save dependencies are deleted before the game quits.
            if (game.SaveManager.IsIronmanMode)
            {
                if (game.SaveManager.CurrentGameId.IsValid)
                {
                    yield return game.Timing.Call(game.SaveManager.IronmanSave(false));
                }
            }
           
            yield return game.Timing.Call(game.SaveManager.DeleteCurrentDependencies());            
            game.FinishLevelAndQuitGame();
        }
    }
}
