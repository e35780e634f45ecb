/*
 * Checks the time control's label through three phases: paused at the start, a speed shown while
 * the aircraft flies to the scavenging site after its first menu item is picked, and paused again,
 * with the GAME PAUSED banner, once the pause button is pressed.
 */
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class TimeControlTests
    {
        [Fact]
        public void TheTimeControlShowsTheSpeedWhileTheAircraftFliesAfterMoveHereAndPausedWhenPaused()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            Assert.Contains("TimeControl\n  \"Paused\" \"08:00\"", session.Run("click ExitButton", "screen").Replace("\r", ""));

            string flying = session.Run("click Site_Scavenging", "wait 1", "click MenuItem0", "wait 30", "screen").Replace("\r", "");
            // Only "08:2" is matched, so any clock value from 08:20 to 08:29 after the 30-frame
            // wait passes.
            Assert.Contains("TimeControl\n  \"Fast\" \"08:2", flying);
            Assert.DoesNotContain("GAME PAUSED", flying);

            string paused = session.Run("click PauseTimeButton", "wait 5", "screen").Replace("\r", "");
            Assert.Contains("TimeControl\n  \"Paused\"", paused);
            Assert.Contains("GAME PAUSED", paused);
        }
    }
}
