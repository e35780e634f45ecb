/*
 * Sets up the main menu. It decides which of the continue, load, quickload and exit buttons are
 * visible and builds one new game button per game mode from a template. Continue loads the latest
 * save, quickload runs a quick load, exit finishes the level and quits, and the game guide opens a
 * PDF from the streaming assets. A new game button raises OnNewGeoscape for geoscape game modes,
 * and otherwise finishes the level with a result that carries the mode's scene binding.
 */
using System;
using System.IO;
using Base;
using Base.Core;
using Base.Platforms;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Home.View.ViewModules
{
    public class UIModuleMainMenuButtons : UIModuleBehavior
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public GameObject TemplateMenuButton;
        [LinkableUIAsset]
        public Button ContinueButton;
        [LinkableUIAsset]
        public Button QuckloadButton;
        [LinkableUIAsset]
        public GameObject GameModueButtonsGroup;
        [LinkableUIAsset]
        public Button LoadGameButton;
        [LinkableUIAsset]
        public Button OptionsButton;
        [LinkableUIAsset]
        public Button GameGuideButton;
        [LinkableUIAsset]
        public Button CreditsButton;
        [LinkableUIAsset]
        public Button ExitButton;
        [LinkableUIAsset]
        public UINavigationalElementsHolder NavigationHolder;

        public event Action<GeoscapeGameModeDef> OnNewGeoscape;

        private void Awake()
        {
            // These listeners are added once in Awake, while Init can run many times, so these
            // buttons do not collect duplicate handlers.
            ContinueButton.onClick.AddListener(() => OnContinueGameButtonClicked());
            QuckloadButton.onClick.AddListener(() => OnQuickloadButtonClicked());
            GameGuideButton.onClick.AddListener(() => OnGameGuideButtonClicked());
            ExitButton.onClick.AddListener(() => OnExitButtonClicked());
        }

        public void Init(Platform platform, MenuLevelParams menuParams)
        {
            var phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            ExitButton.gameObject.SetActive(platform.CanExitApplication());
            var saveGameExist = phoenixGame.SaveManager.LatestSave != null;
            // Continue and load appear only when the menu params ask for the continue button and a
            // latest save exists.
            ContinueButton.gameObject.SetActive(menuParams.ShowContinueButton & saveGameExist);
            LoadGameButton.gameObject.SetActive(menuParams.ShowContinueButton & saveGameExist);
            // Quickload is always hidden by Init, although its click handler stays attached.
            QuckloadButton.gameObject.SetActive(false);

            // Clear the New Game buttons created by a previous initialization
            foreach (Transform gameModeButton in GameModueButtonsGroup.transform)
            {
                // Unity's Destroy takes effect at the end of the frame, so destroying children
                // while iterating the transform does not disturb the loop.
                Destroy(gameModeButton.gameObject);
            }

            // Create New Game buttons
            foreach (GameModeDef gameModeDef in menuParams.GameModeDefs)
            {
                // The template stays in place. Each copy is activated so it shows even when the
                // template object is inactive.
                var newGameButton =  Instantiate(TemplateMenuButton, GameModueButtonsGroup.transform);
                newGameButton.gameObject.SetActive(true);
                // Inactive Text components are included, and the first one found in hierarchy
                // order gets the mode's play text in upper case.
                var gameModeTexts = newGameButton.GetComponentsInChildren<Text>(true);
                gameModeTexts[0].text = gameModeDef.PlayText.Localize().ToUpper();
                // Each iteration captures its own gameModeDef, so every button starts its own
                // mode.
                newGameButton.GetComponentInChildren<Button>().onClick.AddListener(
                    () => OnNewGameButtonClicked(gameModeDef)
                );
            }
        }

        private void OnContinueGameButtonClicked()
        {
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            // The load of the latest save is handed to the TimeSource timing to run, not called
            // directly here.
            GameUtl.GameComponent<TimeSource>().Timing.Start(phoenixGame.SaveManager.LoadGame(phoenixGame.SaveManager.LatestSave));
        }

        private void OnQuickloadButtonClicked()
        {
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            GameUtl.GameComponent<TimeSource>().Timing.Start(phoenixGame.SaveManager.QuickLoad());
        }

        private void OnNewGameButtonClicked(GameModeDef gameModeDef)
        {
            // Geoscape modes are left to OnNewGeoscape listeners; any other mode finishes the
            // level straight away.
            if (gameModeDef is GeoscapeGameModeDef)
            {
                OnNewGeoscape?.Invoke(gameModeDef as GeoscapeGameModeDef);
                return;
            }

            var phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            phoenixGame.FinishLevel(new Common.Levels.Params.PlayNewGameResult
            {
                LevelSceneBinding = gameModeDef.LevelSceneBinding
            });
        }

        private void OnGameGuideButtonClicked()
        {
            string fileName = "PhoenixPointGameGuide.pdf";
            string pdfPath = Path.Combine(Application.streamingAssetsPath, "Docs");
            // Builds a file URL to Docs/PhoenixPointGameGuide.pdf under the streaming assets path
            // and passes it to Application.OpenURL.
            Application.OpenURL("file://" + Path.Combine(pdfPath, fileName));
        }

        private void OnExitButtonClicked()
        {
            // The button is disabled first, so further clicks while the game is quitting do not
            // call quit again.
            ExitButton.interactable = false;
            GameUtl.GameComponent<PhoenixGame>().FinishLevelAndQuitGame();
        }
    }
}
