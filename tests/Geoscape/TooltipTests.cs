/*
 * Checks tooltips and translated labels. The geoscape test rests the pointer on controls long
 * enough for their tooltips to show and checks their English text. It then switches the language
 * to German before a research completes, so the notice and its tooltip are produced in German. The
 * battle test reads the navigation buttons' labels in English, switches language and reads them
 * again.
 */
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class TooltipTests
    {
        [Fact]
        public void AControlsTooltipSaysWhatItDoesAndTheResearchModalsLabelTurnsGerman()
        {
            using var session = new PlayerSession();
            session.Start();
            // The extra wait is handed to NewGame together with the option click, so it runs as
            // part of starting the game.
            session.NewGame("click GameOptionToggle", "wait 2");
            session.Run("click ExitButton", "wait 3");
            // A tooltip shows 0.4 s after the pointer rests on its control.
            string pause = session.Run("point PauseTimeButton", "wait 30", "screen");
            Assert.Contains("\"Pause or resume time\"", pause);
            // The manufacturing screen writes its filters' tooltips from its own terms.
            string filter = session.Run("click ManufacturingButton", "wait 3", "point ArmorFilterButton", "wait 30", "screen");
            Assert.Contains("\"Show armour\"", filter);
            // Both outputs are checked together so that neither tooltip fell back to placeholder
            // text.
            Assert.DoesNotContain("tooltip placeholder", pause + filter);

            // The language is set before the research completes, so the notice button it raises
            // must already carry German text.
            string modal = session.Run("click GeoscapeButton", "wait 3", "set_language German", "research complete px PX_AlienBiology", "wait 3",
                "point NewResearchesButton", "wait 30", "screen");
            Assert.Contains("NewResearchesButton \"Neue Forschung verfügbar\"", modal);
            Assert.Contains("\"Forschungsliste öffnen\"", modal);
        }

        [Fact]
        public void TheBattlesNavigationButtonsShowTheirTermsInTheLanguageChosen()
        {
            using var session = new PlayerSession();
            // StartBattle opens a battle directly, with no geoscape before it.
            session.StartBattle();
            string english = session.Run("screen");
            Assert.Contains("NavRotateCameraClockwise \"ROTATE RIGHT\"", english);
            Assert.Contains("NavShowOptions \"MENU\"", english);

            // Switching the language while the battle runs must relabel buttons already on screen,
            // without restarting the battle.
            string german = session.Run("set_language German", "screen");
            Assert.Contains("NavRotateCameraCntrClockwise \"NACH LINKS DREHEN\"", german);
            Assert.Contains("NavShowOptions \"MENÜ\"", german);
        }
    }
}
