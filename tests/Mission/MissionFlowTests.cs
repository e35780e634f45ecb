using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class MissionFlowTests
    {
        [Fact]
        public void TheScavengingSiteExploredFromTheSiteMenuOpensItsBriefThenTheDeploymentThenTheBattle()
        {
            using var session = new PlayerSession();
            session.Start();
            session.Run("click AcceptButton", "wait 10", "click OKButton", "wait 10",
                "click GameModeButton(Clone)", "wait 5", "click GameOptionToggle", "click StartButton", "wait 90",
                "click Site_Scavenging", "wait 1", "click Site_Scavenging", "wait 1", "click MenuItem0", "wait 300");
            string brief = session.Run("click MenuItem0", "wait 300", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoScavengeBrief", brief);
            Assert.Contains("\"Pandorans\"", brief);
            Assert.Contains("Button CancelButton", brief);

            string deployment = session.Run("click ConfirmButton", "wait 10", "screen");
            Assert.Contains("Geoscape UI State: GeoRosterDeployment", deployment);
            Assert.Contains("\"Squad: 2/8\"", deployment);

            string battle = session.Run("click DeployButton", "wait 100");
            Assert.Contains("====== Run Tactical Game ======", battle);
        }
    }
}
