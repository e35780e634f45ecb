using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class BaseDefenseTests
    {
        [Fact]
        public void AnAlienAttackOnThePhoenixBaseIsBriefedFoughtWithItsSoldiersAndLostWithTheBase()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            string brief = session.Run("point Site_PhoenixBase", "create_mission base", "wait 5", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoPhoenixBaseDefenseBrief", brief);
            Assert.Contains("is under attack by Pandorans!", brief);

            // Confirm fights at once with the soldiers at the base.
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton");
            Assert.Contains("====== Run Tactical Game ======", battle);
            Assert.Contains("Soldier_2: StartTurn()", battle);

            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoPhoenixBaseDefenseOutcome", "lose", "wait 30", "click ContinueButton");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoPhoenixBaseDefenseOutcome", outcome);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            Assert.Equal(GeoSiteState.Destroyed, level.Map.AllSites.Single(s => s.name == "Site_PhoenixBase").State);
            Assert.True(level.AlienFaction.SDI > 0);
        }
    }
}
