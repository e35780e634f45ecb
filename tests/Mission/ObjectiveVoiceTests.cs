/*
 * Checks two texts a player sees and hears: the crate objective of a scavenging battle with its
 * counts, and the voice preview in soldier customization, which needs the Barks bank loaded first.
 */
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class ObjectiveVoiceTests
    {
        [Fact]
        public void AScavengingBattlesObjectivesListTheCratesToKeepWithTheirCounts()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected",
                "click Site_Exploration", "create_mission scavenging", "launch_mission") + session.Run("screen");
            // The objective must be registered for Phoenix with the crate description key before
            // its text is shown.
            Assert.Contains("with description KEY_TAC_OBJECTIVE_PROTECT_CRATES_DESCRIPTION for faction Phoenix", battle);
            Assert.Contains("\"Eliminate all enemy units.\" \"Keep the resource crates intact (1/1).\"", battle);
        }

        [Fact]
        public void AVoiceChangedInCustomizationPlaysItsPreviewFromTheLoadedBarkBank()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The right arrow of the voice setting changes the voice, and that change triggers the
            // preview.
            string customize = session.Run("click Button", "wait 5", "click CustomizeButton", "wait 5",
                "click VoiceCustomization/RightArrow", "wait 3");
            // The bank request must be valid and the bank loaded before the preview event is
            // posted.
            Assert.DoesNotContain("Null or invalid sound bank load request!", customize);
            Assert.Contains("Wwise: bank Barks loaded", customize);
            Assert.Contains("Wwise: event VoicePreview posted", customize);
        }
    }
}
