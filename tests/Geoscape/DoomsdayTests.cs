using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class DoomsdayTests
    {
        [Fact]
        public void TheDoomsdayClocksFillingAtMidnightRaisesTheEndEventWhoseChoiceEndsTheGame()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // One short of full, the SDI change raises no end.
            string near = session.Run("click ExitButton", "wait 3", "alien_add_sdi 499", "wait 3", "alien_stats");
            Assert.Contains("SDI: 499/500", near);
            Assert.DoesNotContain("PX_DOOMSDAY", near);

            // The next midnight's daily update fills the clock: its SDIChanged meets the event's SDI condition.
            string end = session.RunUntil("Geoscape Event 'PX_DOOMSDAY' triggered!", "geo_speed 100", "key space") + session.Run("wait 3", "screen");
            Assert.Contains("\"The Doomsday Clock has struck\"", end);

            string over = session.Run("click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 10", "key escape", "wait 5", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoCutscene", over);
            Assert.Contains("\"GAME OVER\" \"The Phoenix Project has failed.\"", over);
        }
    }
}
