/*
 * Drives a full game session through the geoscape's screens with commands and checks the text
 * dumps the session returns. Each test starts a fresh session with NewGameWithoutTutorial, then
 * runs a chain of clicks, keys and waits. It asserts on screen dumps and logged lines, and uses
 * LastState to pick the final UI state out of that output, so a test can tell that the map was
 * reached again. Each test disposes its session through a using, and several also check the
 * collected output for logged exceptions.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these engine-driven sessions
    /// run one after another.
    /// </summary>
    [Collection("EngineLoop")]
    public class GeoScreensTests
    {
        /// <summary>
        /// Starts the engine, then begins a new game with a click on GameOptionToggle and a 2 wait
        /// as its setup commands; the caller owns the returned session and must dispose it.
        /// </summary>
        private static PlayerSession NewGameWithoutTutorial()
        {
            var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle", "wait 2");
            return session;
        }

        /// <summary>
        /// The geoscape's last UI state change in the output: the telemetry's batch, sent 10 s of real time after
        /// its first event, may log after it from its own thread.
        /// </summary>
        internal static string LastState(string output) => Regex.Matches(output, @"Geoscape UI (Exit )?State: \S+").Last().Value;

        [Fact]
        public void ManufacturingOpensOnTheFirstTabWithItemsToMake()
        {
            using PlayerSession session = NewGameWithoutTutorial();
            string manufacturing = session.Run("click ExitButton", "wait 3", "click ManufacturingButton", "wait 5", "screen");
            // A greyed armour filter next to a listed Medkit shows that the screen settled on a
            // tab other than armour.
            Assert.Contains("Button+PhoenixGeneralButton ArmorFilterButton (greyed)", manufacturing);
            Assert.Contains("GeoManufacturingItemListPrefab(Clone) \"Medkit\"", manufacturing);
        }

        [Fact]
        public void TheLogPhoenixpediaCreditsHelpAndOutlinerOpenWithTheirContentAndCloseBackToTheMap()
        {
            using PlayerSession session = NewGameWithoutTutorial();
            string help = session.Run("screen", "click ExitButton", "wait 3", "key f1", "wait 3", "screen");
            // Splitting on the sentence yields one more piece than there are occurrences, so 3
            // pieces means the help text appeared exactly twice across the combined output of the
            // two screen dumps.
            Assert.Equal(2, help.Split("F1 shows this help.").Length - 1);

            // A research completed by command raises the new-research notice; going from it to the
            // map and opening the log lets the dump show the completion entry.
            string log = session.Run("research complete px AlienBiology", "wait 3", "click NewResearchesButton", "wait 3",
                "click GeoscapeButton", "wait 3", "click LogButton", "wait 3", "screen", "click CloseButton", "wait 3");
            Assert.Contains("\"Research completed: Alien Biology\"", log);
            // LastState must read VehicleSelected after CloseButton, which shows that closing the
            // log returned to the map and left no other state last.
            Assert.Equal("Geoscape UI State: VehicleSelected", LastState(log));

            string pedia = session.Run("click PhoenixpediaButton", "wait 3", "screen", "click GeoscapeButton", "wait 3");
            Assert.Contains("Button PhoenixpediaEntry \"The Geoscape\"", pedia);
            Assert.Equal("Geoscape UI State: VehicleSelected", LastState(pedia));

            // The credits are opened by command and dismissed with Escape, and the state check
            // confirms that the map came back.
            string credits = session.Run("credits", "wait 3", "screen", "key escape", "wait 3");
            Assert.Contains("\"CREDITS\" \"Thank you for playing.\"", credits);
            Assert.Equal("Geoscape UI State: VehicleSelected", LastState(credits));

            // With its last aircraft lost, the map shows nothing selected: the outliner lists the base.
            string outliner = session.Run("click Site_PhoenixBase", "wait 3", "vehicle_destroy", "wait 3", "click GeoscapeButton", "wait 3", "screen");
            // Only NothingSelected is expected here, because the vehicle was destroyed while the
            // base was selected.
            Assert.Contains("Geoscape UI State: NothingSelected", outliner);
            Assert.Contains("Button OutlinerBaseItem(Clone) \"Phoenix Base Alpha\"", outliner);
            // All five outputs are joined, so one check covers every step for a logged exception.
            Assert.DoesNotContain("Exception", help + log + pedia + credits + outliner);
        }

        [Fact]
        public void TheLastResearchsModalOffersNoNewResearchAndItsContinueButtonClosesIt()
        {
            using PlayerSession session = NewGameWithoutTutorial();
            // Completing PX_AlienCommand by command raises the research modal; it must offer only
            // Continue and no link to new research.
            string modal = session.Run("research complete px PX_AlienCommand", "wait 3", "screen");
            Assert.Contains("Button CloseButton \"Continue\"", modal);
            Assert.DoesNotContain("NewResearchesButton", modal);

            string closed = session.Run("click CloseButton", "wait 3", "screen");
            Assert.DoesNotContain("CloseButton", closed);
            // Closing the modal removes CloseButton from the dump and leaves the map in
            // VehicleSelected.
            Assert.Equal("Geoscape UI State: VehicleSelected", LastState(closed));
        }

        [Fact]
        public void LosingTheLastBaseShowsGameOverAndReturnsToTheMainMenu()
        {
            using PlayerSession session = NewGameWithoutTutorial();
            // Destroying the selected base, then 60 waits and Escape, bring the game-over cutscene
            // state and its text into this output.
            string lost = session.Run("click Site_PhoenixBase", "wait 3", "site_destroy", "wait 60", "key escape", "wait 5", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoCutscene", lost);
            Assert.Contains("\"GAME OVER\" \"The Phoenix Project has failed.\"", lost);

            // A further 60 waits let the game leave the geoscape; the main menu's NEW GAME button
            // shows that it got there.
            string menu = session.Run("wait 60", "screen");
            Assert.Contains("GameModeButton(Clone) \"NEW GAME\"", menu);
        }

        [Fact]
        public void ThePauseMenuOverwritesDeletesAndLoadsSavesAndTheQuickKeysSaveAndLoad()
        {
            using PlayerSession session = NewGameWithoutTutorial();
            // Escape opens the pause menu on the map and closes it again.
            Assert.Contains("Button ResumeButton", session.Run("key escape", "wait 3", "screen"));
            Assert.DoesNotContain("Button ResumeButton", session.Run("key escape", "wait 3", "screen"));

            // A save and a load are spread over frames by real time: each is waited for, as a user does; a loaded
            // geoscape takes keys once its curtain has lifted, half a second after it starts.
            string output = session.RunUntil("Accessing first.zsav in mode Write: completed successfully!", "save_game first")
                + session.RunUntil("Accessing second.zsav in mode Write: completed successfully!", "save_game second")
                + session.RunUntil("Accessing second_1.zsav in mode Write: completed successfully!",
                    "key escape", "wait 3", "click SaveButton", "wait 3", "click SaveButton", "wait 3", "screen", "click Yes")
                + session.RunUntil("Geoscape UI State: VehicleSelected", "click CloseButton", "wait 3", "click LoadButton", "wait 3",
                    "click DeleteButton", "wait 3", "click Yes", "wait 10", "click LoadButton", "wait 3", "click Yes")
                + session.RunUntil("Accessing quicksave.zsav in mode Write: completed successfully!", "wait 20", "key f5")
                + session.RunUntil("Geoscape UI State: VehicleSelected", "key f9");
            // Carriage returns are removed so that the multi-line dialog dump matches whichever
            // line endings the output uses.
            Assert.Contains("DialogBox\n  \"Overwrite this save?\"\n  Button Yes \"Yes\"\n  Button No \"No\"", output.Replace("\r", ""));
            // The menu save confirmed through the overwrite prompt writes second_1, the Load
            // screen's delete removes it, and the load that follows reports first.
            Assert.Contains("WriteSavegame called for second_1", output);
            Assert.Contains("DeleteSavegame called for second_1", output);
            Assert.Contains("Loading game... first", output);
            Assert.Contains("WriteSavegame called for quicksave", output);
            Assert.Contains("Loading game... quicksave", output);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
