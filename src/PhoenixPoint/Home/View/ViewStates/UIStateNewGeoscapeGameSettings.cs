/*
 * Builds the new-game settings screen for one Geoscape game mode and turns the player's choices
 * into the level that starts the campaign. EnterState lists the shared difficulty levels and a
 * tutorial checkbox, and preselects the values saved from the previous new game. On confirm it
 * clones the mode's Geoscape parameters and applies the chosen difficulty and options. It then
 * builds a scene binding, wrapped with tutorial levels when the tutorial is on, finishes the
 * current level with it, and saves the choices as the next defaults. Back returns to the previous
 * state.
 */
using Base.Core;
using Base.Input;
using Base.Levels;
using Base.Platforms;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Home.View.ViewControllers;
using PhoenixPoint.Home.View.ViewModules;
using System.Collections.Generic;
using System.Linq;

namespace PhoenixPoint.Home.View.ViewStates
{
    public class UIStateNewGeoscapeGameSettings : HomeScreenViewState
    {
        #region DTO
        /// <summary>
        /// Data for one checkbox row in the secondary options list, bound to its view controller by
        /// BindSecondaryOptions.
        /// </summary>
        private class OptionEntry
        {
            public LocalizedTextBind Text;
            public LocalizedTextBind Description;
            public bool DefaultChecked;
        }
        #endregion

        private GeoscapeGameModeDef _gameModeDef;

        #region PROPERTIES
        private UIModuleGameSettings _gameSettings
        {
            get { return _homeScreenModules.GameSettings; }
        }
        #endregion

        #region STATE
        /// <summary>
        /// A row's position in this list is the OptionIndex that GameSettings_OnConfirm maps to
        /// tutorial (0) and ironman (1).
        /// </summary>
        private List<OptionEntry> _secondaryOptions = new List<OptionEntry>();
        #endregion

        #region METHODS

        public UIStateNewGeoscapeGameSettings(GeoscapeGameModeDef gameMode)
        {
            _gameModeDef = gameMode;
        }
        
        protected override void EnterState()
        {
            var sharedData = GameUtl.GameComponent<SharedData>();
            GameDifficultyLevelDef[] difficulties = sharedData.DifficultyLevels;

            _gameSettings.MainOptions.SetOptions(difficulties, BindDifficulties);

            // The default is the second difficulty, clamped to the list: with 4 levels Min(2,4)-1
            // = 1, with 1 level it is 0, and with none it is -1, which skips the preselection
            // below.
            int prevDifficultySelectionIndex = UnityEngine.Mathf.Min(2, difficulties.Length) - 1;
            bool prevTutorialEnabled = true;

            var optionsComp = GameUtl.GameComponent<OptionsComponent>();
            var optionsManager = GameUtl.GameComponent<OptionsManager>().OptionsManagerDef;

            // A previously saved choice, if any, replaces these defaults; GameSettings_OnConfirm
            // is what writes them.
            prevDifficultySelectionIndex = optionsComp.Options.Get(optionsManager.NewGameDifficultyOption, prevDifficultySelectionIndex);
            prevTutorialEnabled = optionsComp.Options.Get(optionsManager.NewGameTutorialEnabledOption, prevTutorialEnabled);

            _secondaryOptions.Add(new OptionEntry { Text = _gameSettings.TutorialOptionText, Description = _gameSettings.TutorialOptionDetails, DefaultChecked = prevTutorialEnabled });

            Context.View.MainUILayer.SetActiveState(HomeScreenMainUILayerStates.NewGeoscapeGameSettings);
            Context.View.SetInputState(HomeScreenInputStates.Menu);

            _gameSettings.OnConfirm += GameSettings_OnConfirm;
            _gameSettings.OnBack += OnSettingsBackClicked;

            if(prevDifficultySelectionIndex >= 0)
            {
                // Marks the row and fires its click callback as if it were pressed, so the
                // selection is handled the same way as a real click.
                _gameSettings.MainOptions.Elements[prevDifficultySelectionIndex].IsSelected = true;
                _gameSettings.MainOptions.Elements[prevDifficultySelectionIndex].SelectButton.PointerClicked?.Invoke();
            }

            _gameSettings.SecondaryOptions.SetOptions(_secondaryOptions, BindSecondaryOptions);

            _gameSettings.InitEntitlementContent();
        }

        protected override void ExitState()
        {
            // Matches the subscriptions in EnterState, so a later entry does not run confirm or
            // back twice.
            _gameSettings.OnConfirm -= GameSettings_OnConfirm;
            _gameSettings.OnBack -= OnSettingsBackClicked;
        }

        private void BindDifficulties(GameOptionViewController element, GameDifficultyLevelDef difficulty)
        {
            // Difficulty rows start unchecked; EnterState applies the saved choice afterwards.
            element.Set(difficulty.Name, difficulty.Description, false);
        }

        private void BindSecondaryOptions(GameOptionViewController element, OptionEntry option)
        {
            element.Set(option.Text, option.Description, option.DefaultChecked);
        }

        private void GameSettings_OnConfirm()
        {
            // Takes the first selected difficulty; First() throws if nothing is selected.
            int difficultyIndex = _gameSettings.MainOptions.Selected.First().OptionIndex;
            var sharedData = GameUtl.GameComponent<SharedData>();

            GameDifficultyLevelDef difficulty = sharedData.DifficultyLevels[difficultyIndex];
            List<int> secondaryOptionIndices = _gameSettings.SecondaryOptions.Selected.Select(s => s.OptionIndex).ToList();

            int tutorialOptionIndex = 0;
            int ironmanOptionIndex = 1;
            // Works on the Clone() result, not on the game mode's own parameters object.
            GeoscapeGameParams newGameParams = ((GeoscapeGameParams)_gameModeDef.LevelSceneBinding.LevelParams).Clone();
            newGameParams.Difficulty = difficulty;
            // An option is on only when its row index is in the selected set; for example,
            // selecting {0} gives tutorial on and ironman off.
            newGameParams.TutorialEnabled = secondaryOptionIndices.Contains(tutorialOptionIndex);
            newGameParams.IsIronmanMode = secondaryOptionIndices.Contains(ironmanOptionIndex);
            var deactivatedDLCs = _gameSettings.GetDeactivatedEntitlements();
            newGameParams.EnabledDlc = deactivatedDLCs.ToArray();

            LevelSceneBinding sceneBinding = null;
            sceneBinding = CreateSceneBinding(newGameParams);

            // Hands the built binding to the game as a new-game result; the options are stored
            // after this.
            GameUtl.GameComponent<PhoenixGame>()
                .FinishLevel(new PlayNewGameResult()
                {
                    LevelSceneBinding = sceneBinding
                });

            var optionsComponent = GameUtl.GameComponent<OptionsComponent>();
            var optionDefs = GameUtl.GameComponent<OptionsManager>().OptionsManagerDef;
            // Saves the choices that EnterState reads back as defaults on the next visit.
            optionsComponent.Options.Set(optionDefs.NewGameDifficultyOption, difficultyIndex);
            optionsComponent.Options.Set(optionDefs.NewGameTutorialEnabledOption, newGameParams.TutorialEnabled);
            optionsComponent.Options.Set(optionDefs.NewGameDisabledDLCsOption, deactivatedDLCs);
        }

        private void OnSettingsBackClicked()
        {
            SwitchToPreviousState();
        }

        /// <summary>
        /// With the tutorial on, returns a fresh binding whose params hold the Geoscape binding
        /// plus one binding per tutorial level, in TutorialLevels order, each with its own level
        /// params; otherwise returns the Geoscape binding with gameParams added.
        /// </summary>
        private LevelSceneBinding CreateSceneBinding(GeoscapeGameParams gameParams)
        {
            LevelSceneBinding sceneBinding;

            if (gameParams.TutorialEnabled)
            {
                sceneBinding = new LevelSceneBinding();
                TutotiralGameParams tutorialGameParams = new TutotiralGameParams()
                {
                    GeoscapeSceneBinding = _gameModeDef.LevelSceneBinding.CloneAndAddLevelParams(gameParams),
                    TutorialSceneBinding = new List<LevelSceneBinding>()
                };

                foreach (GeoscapeGameModeDef.TutorialLevelParam param in _gameModeDef.TutorialLevels)
                {
                    ILevelParams tutorialLevelParam = param.LevelParamDef.LevelParams;
                    LevelSceneBinding tutorialBinding = param.SceneDef.Binding.CloneAndAddLevelParams(tutorialLevelParam);

                    tutorialGameParams.TutorialSceneBinding.Add(tutorialBinding);
                }
                sceneBinding.LevelParams = tutorialGameParams;
            }
            else
            {
                sceneBinding = _gameModeDef.LevelSceneBinding.CloneAndAddLevelParams(gameParams);
            }
            return sceneBinding;
        }
        #endregion
    }
}
