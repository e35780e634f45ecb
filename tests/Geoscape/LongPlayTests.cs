using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class LongPlayTests
    {
        [Fact]
        public void TenDaysOfGeoscapeTimeRaiseTheDoomsdayClockDailyAndTheHavensKeepTheirPeople()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            GeoHaven[] havens = level.Map.SitesByType[GeoSiteType.Haven].Select(s => s.GetComponent<GeoHaven>()).ToArray();
            int[] populations = havens.Select(h => h.Population).ToArray();

            // At 300 times 300 a frame is 3000 s of game time: 300 frames run from 14.01 08:00 past ten midnights.
            string played = session.Run("click ExitButton", "wait 3", "geo_speed 300", "key space", "wait 300", "key space", "alien_stats");
            // The aliens' daily update adds the Veteran's 2 SDI a day; the havens' people feed themselves.
            Assert.Contains("SDI: 20/500", played);
            Assert.Equal(populations, havens.Select(h => h.Population).ToArray());
            Assert.DoesNotContain("Exception", played);
        }
    }
}
