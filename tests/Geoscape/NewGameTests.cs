/*
 * Drives the real boot scene from the intro through the first menus into a new campaign, then
 * checks that the geoscape's clock runs and that a queued research completes. DataRoot owns the
 * loaded data and its RunUntil helpers, which run frames until a control or condition appears.
 * Click feeds pointer events to the controls found this way. The errors collected in DataRoot must
 * stay empty.
 */
using System;
using Base.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewStates;
using Tests.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class NewGameTests
    {
        [Fact]
        public void ANewGamesGeoscapePassesGameTimeAndCompletesAQueuedResearchThatRevealsTheNext()
        {
            using var data = new DataRoot();
            SceneManager.LoadScene("Boot");
            data.SkipIntro();
            // Each RunUntilActive returns the control once it is active, so every click waits for
            // the previous screen to be ready.
            data.RunUntilActive("AcceptButton").GetComponent<Button>().onClick.Invoke();
            data.RunUntilActive("OKButton").GetComponent<PhoenixGeneralButton>().PointerClicked();
            data.RunUntilActive("ExitButton");

            // What the new game settings' Start does with the campaign mode's binding.
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
            game.FinishLevel(new PlayNewGameResult { LevelSceneBinding = game.Def.GameModeDefs[0].LevelSceneBinding });

            // The null-conditionals keep the condition false while no level or no
            // GeoLevelController exists yet, during the switch to the geoscape.
            data.RunUntil(() => GameUtl.CurrentLevel()?.GetComponent<GeoLevelController>()?.View.CurrentViewState is UIStateVehicleSelected, "the geoscape");
            Click(data.RunUntilActive("ResearchButton"));
            Click(data.RunUntilActive("AddToQueueButton"));
            Click(data.RunUntilActive("GeoscapeButton"));
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            DateTime start = level.Timing.Now.DateTime;
            // The campaign starts at the game def's start time, not at the calendar's zero.
            Assert.Equal(2047, start.Year);
            Click(data.RunUntilActive("PauseTimeButton"));

            ResearchElement[] research = level.PhoenixFaction.Research.AllResearchesArray;
            Assert.True(research[0].IsInProgress);
            // Waiting for NewResearchesButton lets frames, and so game time, run until the
            // completion notice shows.
            data.RunUntilActive("NewResearchesButton");

            Assert.True(research[0].IsCompleted);
            Assert.True(research[1].IsUnlocked);
            // At least two game hours must have passed since the start time, which was read before
            // the time control was clicked.
            Assert.True(level.Timing.Now.DateTime >= start.AddHours(2));
            Assert.Empty(data.Errors);
        }

        // As the player's pointer clicks a control: the button and the game's own button both take it.
        private static void Click(GameObject go)
        {
            // The event's hovered list and rawPointerPress name the control, and down, up and then
            // click run in the order a real pointer produces them, for handlers that need a press
            // before a click.
            var data = new PointerEventData(EventSystem.current) { eligibleForClick = true, clickCount = 1, rawPointerPress = go };
            data.hovered.Add(go);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
        }
    }
}
