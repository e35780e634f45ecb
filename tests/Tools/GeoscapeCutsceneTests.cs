/*
 * Boots a game, enters the geoscape the way a new campaign does, and drives the play_cutscene
 * console command through it. With subtitles on, the single Text named Subtitles shows the
 * script's two lines in turn, and escape returns to the vehicle-selected view state. With the
 * option off, the cutscene view state is entered but the subtitle object stays inactive.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewStates;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Tools
{
    /// <summary>
    /// Sharing this collection with the other engine-loop tests means xUnit never runs them in
    /// parallel against the one running engine.
    /// </summary>
    [Collection("EngineLoop")]
    public class GeoscapeCutsceneTests
    {
        [Fact]
        public void PlayCutsceneInTheGeoscapeShowsItsSubtitlesInTurnWhenTheOptionIsOnAndEndsOnEscape()
        {
            using (var game = new BootedGame())
            {
                // What the new game settings' Start does with the campaign mode's binding.
                PhoenixGame phoenix = GameUtl.GameComponent<PhoenixGame>();
                phoenix.FinishLevel(new PlayNewGameResult { LevelSceneBinding = phoenix.Def.GameModeDefs[0].LevelSceneBinding });
                // Waiting for the vehicle-selected state, not just for the level to load, ensures
                // the console command is issued once the geoscape accepts input.
                game.RunUntil(() => GameUtl.CurrentLevel()?.GetComponent<GeoLevelController>()?.View.CurrentViewState is UIStateVehicleSelected, "the geoscape");

                game.Type("play_cutscene PlaceholderCutscene");
                game.Run(30);
                // This lookup is made once and reused after the option is turned off, so the last
                // assertion checks the same object that showed the lines.
                Text subtitles = Object.FindObjectsOfType<Text>().Single(t => t.name == "Subtitles");
                Assert.Equal("The signal came from the south.", subtitles.text);
                game.Run(60);
                Assert.Equal("We leave at dawn.", subtitles.text);
                game.Key("escape");
                Assert.IsType<UIStateVehicleSelected>(GameUtl.CurrentLevel().GetComponent<GeoLevelController>().View.CurrentViewState);

                GameUtl.GameComponent<OptionsComponent>().Options.Set("SubtitlesEnabled", false);
                game.Type("play_cutscene PlaceholderCutscene");
                game.Run(30);
                Assert.IsType<UIStateGeoCutscene>(GameUtl.CurrentLevel().GetComponent<GeoLevelController>().View.CurrentViewState);
                Assert.False(subtitles.gameObject.activeInHierarchy);
            }
        }
    }
}
