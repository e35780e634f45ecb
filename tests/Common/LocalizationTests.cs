/*
 * Reads PlayerSession "screen" dumps to check that on-screen texts follow a language change,
 * whether made by console or by the options dropdown. It also checks that the chosen language is
 * kept at the next Start, and that the equipment screen shows storage in English with a count out
 * of 50.
 */
using Xunit;

namespace Tests.Common
{
    [Collection("EngineLoop")]
    public class LocalizationTests
    {
        [Fact]
        public void SwitchingTheLanguageByConsoleOrInTheInterfaceOptionsChangesTheTextsOnScreen()
        {
            using var session = new PlayerSession();
            session.Start();
            Assert.Contains("German", session.Run("languages"));

            string german = session.Run("set_language German", "screen");
            Assert.Contains("Button AcceptButton \"AKZEPTIEREN\"", german);

            // An unsupported language leaves German as the current one.
            Assert.Contains("language not supported!", session.Run("set_language Klingon"));
            Assert.Contains("curr language: German", session.Run("languages"));

            // From German, next_language gives English.
            string english = session.Run("next_language", "screen");
            Assert.Contains("Button AcceptButton \"ACCEPT\"", english);

            string options = session.Run("click AcceptButton", "click OKButton", "click OptionsButton", "click InterfaceTab",
                "click LanguageSelectionDropdown", "click Item 1", "screen");
            Assert.Contains("Toggle SubtitlesEnabledToggle (on) \"Untertitel\"", options);

            string newGame = session.Run("click CloseButton", "click GameModeButton(Clone)", "wait 5", "screen");
            Assert.Contains("Difficulty4 \"Legende\"", newGame);
            Assert.Contains("AddOn1 \"Erste Erweiterung\" \"NICHT IM BESITZ\"", newGame);
            Assert.Contains("StartButton \"STARTEN\"", newGame);
        }

        [Fact]
        public void TheLanguageChosenIsKeptAtTheNextStart()
        {
            using var session = new PlayerSession();
            session.Start();
            session.Run("set_language German");

            // The second Start relaunches, so German must have been stored and read back.
            session.Start();
            Assert.Contains("curr language: German", session.Run("languages"));
            Assert.Contains("Button AcceptButton \"AKZEPTIEREN\"", session.Run("screen"));
        }

        [Fact]
        public void TheEquipmentScreenShowsItsStorageInPlainEnglishWithItsCounts()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            string equip = session.Run("click Button", "wait 5", "screen");
            // Expects a line such as "Storage 12/50" followed by "Stores" under SoldierEquip.
            Assert.Matches("SoldierEquip\n  .*\"Storage \\d+/50\" \"Stores\"", equip);
        }
    }
}
