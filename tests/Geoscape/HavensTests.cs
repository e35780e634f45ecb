using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class HavensTests
    {
        [Fact]
        public void AnAircraftAtAHavenOpensItsDetailsRecruitsItsSoldierForPayAndTradesMaterialsForFood()
        {
            using var session = new PlayerSession();
            session.Start();
            // A new game without the tutorial reveals the haven nearest to the base; the aircraft flies there.
            session.NewGame("click GameOptionToggle");
            string arrival = session.Run("point Site_HavenNewJericho", "click Site_HavenNewJericho", "wait 3", "click MenuItem0", "wait 300", "screen");
            // The stranger's event comes at an aircraft's first stop at a site: its trade, then its outcome's button.
            Assert.Contains("\"Trade with the stranger (Materials: 50)\"", arrival);
            session.Run("click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3", "click GeoSiteEncountersChoiceButtonPrefab(Clone)", "wait 3");
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            int soldiers = level.PhoenixFaction.Soldiers.Count();
            float supplies = level.PhoenixFaction.Wallet[ResourceType.Supplies].Value;
            float materials = level.PhoenixFaction.Wallet[ResourceType.Materials].Value;

            string details = session.Run("point Site_HavenNewJericho", "click Site_HavenNewJericho", "wait 3", "click MenuItem0", "wait 3", "screen");
            Assert.Contains("Geoscape UI State: UIStateHavenDetailsScreen", details);
            Assert.Contains("RecruitButton \"Recruit\"", details);

            // The recruit costs 40 food and 30 materials (his magazine's 10 among them); the trade gives 20 food for 10 materials.
            string done = session.Run("click RecruitButton", "wait 3", "click TradeOffer0/TradeButton", "wait 3", "click CloseButton", "wait 3");
            Assert.DoesNotContain("Exception", done);
            Assert.Equal(soldiers + 1, level.PhoenixFaction.Soldiers.Count());
            Assert.Equal(supplies - 40 + 20, level.PhoenixFaction.Wallet[ResourceType.Supplies].Value);
            Assert.Equal(materials - 30 - 10, level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
        }

        [Fact]
        public void AManufacturedAircraftAndGroundVehicleAreEachDeployedAtTheBaseFromTheAssetDeploymentScreen()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The aircraft leads the equipment tab; the ground vehicle is alone on the vehicles tab.
            string aircraft = session.Run("click ManufacturingButton", "wait 3", "click EquipmentFilterButton", "wait 3", "click AddToQueueButton", "wait 3",
                "click VehiclesFilterButton", "wait 3", "click AddToQueueButton", "wait 3", "click GeoscapeButton", "wait 3", "click PauseTimeButton", "wait 1500", "screen");
            Assert.Contains("Geoscape UI State: GeoAssetDeployment", aircraft);
            Assert.Contains("A new aircraft is ready", aircraft);

            // The new aircraft stands at the base; time runs again.
            string vehicle = session.Run("click DeployInBaseButton", "wait 3", "click PauseTimeButton", "wait 1500", "screen");
            Assert.Contains("A new ground vehicle is ready", vehicle);
            session.Run("click DeployInBaseButton", "wait 3");

            GeoPhoenixFaction phoenix = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction;
            Assert.Equal(2, phoenix.Vehicles.Count());
            Assert.Contains(phoenix.GroundVehicles.Single(), phoenix.Sites.First().Characters);
        }
    }
}
