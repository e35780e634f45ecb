/*
 * Drives the game from the Boot scene through the engine loop, frame by frame, to check the launch
 * flow: the intro and its subtitles, the licence and telemetry prompts, the main menu, the
 * new-game settings, a battle started straight from the menu, and the credits. The first two tests
 * use a DataRoot, load the scene themselves and invoke the button handlers of objects once they
 * become active. The others use a PlayerSession, which takes text commands such as "click",
 * "wait", "key" and "screen" and returns the text that the assertions search. Each test disposes
 * its session or data root through using, and the "EngineLoop" collection keeps xUnit from running
 * these tests in parallel with the others in that collection.
 */
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Levels;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Game.LevelParams.Defs;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Home.View;
using Player;
using Tests.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Home
{
    [Collection("EngineLoop")]
    public class BootTests
    {
        [Fact]
        public void TheBootSceneStartsTheGameAndAFirstRunGoesThroughTheLicenceAndTelemetryToTheMainMenu()
        {
            using var data = new DataRoot();
            SceneManager.LoadScene("Boot");
            // The intro is skipped before any waiting, so the licence's AcceptButton can come up
            // within the 300 frames given to it.
            data.SkipIntro();

            // Each RunUntilActive waits up to 300 frames for the named object and returns it. The
            // licence's Button is pressed through onClick, while the telemetry prompt's
            // PhoenixGeneralButton is pressed through PointerClicked.
            data.RunUntilActive("AcceptButton", 300).GetComponent<Button>().onClick.Invoke();
            data.RunUntilActive("OKButton", 300).GetComponent<PhoenixGeneralButton>().PointerClicked();
            // The ExitButton coming up marks the main menu as reached.
            data.RunUntilActive("ExitButton", 300);

            // No error may have been collected along the whole path from boot to the menu.
            Assert.Empty(data.Errors);
            // The data starts the free cursor's event system disabled.
            Assert.False(GameObject.Find("FreeCursor").GetComponent<UnityEngine.EventSystems.EventSystem>().enabled);
        }

        [Fact]
        public void NewGameAndStartLeaveTheMenuForTheGeoscapeWithTheChosenSettings()
        {
            using var data = new DataRoot();
            SceneManager.LoadScene("Boot");
            data.SkipIntro();
            data.RunUntilActive("AcceptButton", 300).GetComponent<Button>().onClick.Invoke();
            data.RunUntilActive("OKButton", 300).GetComponent<PhoenixGeneralButton>().PointerClicked();

            data.RunUntilActive("GameModeButton(Clone)", 300).GetComponent<Button>().onClick.Invoke();
            // The tutorial turned off: with it on, the tactical tutorial's battles come before the geoscape.
            data.RunUntilActive("GameOptionToggle", 300).GetComponent<Button>().onClick.Invoke();
            data.RunUntilActive("StartButton", 300).GetComponent<Button>().onClick.Invoke();
            // Frames run at PlayerHost.FrameTime until the current level's params are
            // GeoscapeGameParams, for at most 300 frames. The null-conditional covers frames with
            // no current level while scenes switch, and the cap keeps a failed start from hanging
            // the test, since the assertion below then reports the errors.
            for (int frame = 0; frame < 300 && !(GameUtl.CurrentLevel()?.LevelParams is GeoscapeGameParams); frame++)
                EngineLoop.RunFrame(PlayerHost.FrameTime);

            var geoscape = GameUtl.CurrentLevel()?.LevelParams as GeoscapeGameParams;
            Assert.True(geoscape != null, $"The game did not reach the geoscape. Errors: {string.Join("\n", data.Errors)}");
            // No difficulty was clicked, so the game must start with the second entry of
            // SharedData's DifficultyLevels.
            Assert.Same(GameUtl.GameComponent<SharedData>().DifficultyLevels[1], geoscape.Difficulty);
            Assert.False(geoscape.TutorialEnabled);
            // The home screen's view must be gone once the geoscape has loaded.
            Assert.Null(Object.FindObjectOfType<HomeScreenView>());
        }

        [Fact]
        public void ABattleStartedFromTheMainMenuGoesBackToTheMainMenuWhenItEnds()
        {
            using var session = new PlayerSession();
            session.Start();
            session.Run("click AcceptButton", "click OKButton", "wait 5");
            // As a tactical game mode's button starts its battle.
            DefRepository repo = GameUtl.GameComponent<DefRepository>();
            // The flat battle scene's binding is cloned with the flat tactical level params.
            // FinishLevel with a PlayNewGameResult then switches the game to it.
            LevelSceneBinding battle = repo.GetAllDefs<LevelSceneDef>().Single(d => d.name == "TacticalFlat_LevelSceneDef").Binding
                .CloneAndAddLevelParams(repo.GetAllDefs<TacticalLevelParamsDef>().Single(d => d.name == "TacticalFlat_LevelParamsDef").LevelParams);
            GameUtl.GameComponent<PhoenixGame>().FinishLevel(new PlayNewGameResult { LevelSceneBinding = battle });
            // Pointing only lands on an actor once the battle's UI is up and the camera has
            // stopped moving.
            session.RunUntil("Entering UI state UIStateCharacterSelected");
            session.RunUntilTheCameraStands();

            Assert.Contains("\"Mission Completed\"", session.Run("point Crabman_3", "damage 1000", "wait 60", "screen"));
            string menu = session.Run("click ContinueButton", "wait 120", "screen");
            Assert.Contains("HomeScreen UI State: MainMenu", menu);
            // Leaving the battle must not load its scene again on the way back to the menu.
            Assert.DoesNotContain("Loading scene TacticalFlat", menu);
        }

        [Fact]
        public void EveryLaunchPlaysTheIntroWithItsSubtitlesUntilEscapeSkipsItToTheLicence()
        {
            using var session = new PlayerSession();
            // With skipIntro false, the intro plays from the launch.
            session.Start(skipIntro: false);
            Assert.Contains("\"The world we knew is gone.\"", session.Run("wait 10", "screen"));
            Assert.Contains("\"We begin again.\"", session.Run("wait 60", "screen"));
            // A single escape skips the rest of the intro and brings up the licence's
            // AcceptButton.
            Assert.Contains("Button AcceptButton", session.Run("key escape", "screen"));
        }

        [Fact]
        public void TheIntroLeftAloneEndsAtItsClipsLengthAndGivesWayToTheLicence()
        {
            using var session = new PlayerSession();
            session.Start(skipIntro: false);
            // The intro's clip (Data/Assets) is 5 s long: 150 frames from its start, a few frames into the launch.
            string ended = session.Run("wait 140", "screen");
            Assert.Contains("HomeScreen UI State: LicenseAgreement", ended);
            Assert.Contains("Button AcceptButton", ended);
        }

        [Fact]
        public void TheHardestDifficultyIsNamedDescribedAndStartsTheGameWithItsResources()
        {
            using var session = new PlayerSession();
            session.Start();
            string settings = session.Run("click AcceptButton", "click OKButton", "click GameModeButton(Clone)", "wait 5",
                "click Difficulty4", "wait 3", "screen");
            Assert.Contains("Difficulty4 \"Legend\"", settings);
            Assert.Contains("The hardest challenge: every mistake counts.", settings);

            string geoscape = session.Run("click GameOptionToggle", "click StartButton", "wait 120", "screen");
            // The geoscape's screen shows the starting amounts that this difficulty gives.
            Assert.Contains("\"150 [+0]\" \"75 [+0]\"", geoscape);
        }

        [Fact]
        public void TheCreditsRollToTheirEndAndGiveWayToTheMainMenu()
        {
            using var session = new PlayerSession();
            session.Start();
            string credits = session.Run("click AcceptButton", "click OKButton", "wait 5", "click CreditsButton", "wait 5", "screen");
            Assert.Contains("\"CREDITS\" \"Thank you for playing.\"", credits);

            // After another 300 frames the credits have ended and the main menu is back.
            string ended = session.Run("wait 300", "screen");
            Assert.Contains("HomeScreen UI State: MainMenu", ended);
            Assert.Contains("CreditsButton \"CREDITS\"", ended);
        }
    }
}
