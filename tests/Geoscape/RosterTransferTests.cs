/*
 * Checks the roster's transfer menu, which moves a character between the aircraft and the base at
 * the same site. A soldier goes to the base and back. Then two ground vehicles are manufactured
 * and deployed into the base, and both are offered passage until the aircraft runs out of room,
 * where its menu entry greys out with an error tooltip. Each move is confirmed on the Characters
 * collections of the aircraft and the base site, not only on screen text.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class RosterTransferTests
    {
        [Fact]
        public void TheRostersTransferMenuMovesASoldierAndAGroundVehicleBetweenTheBaseAndTheParkedAircraftWithinItsRoom()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoPhoenixFaction phoenix = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction;
            // Single() makes the test fail at once if a new game ever starts with anything other
            // than one aircraft.
            GeoVehicle aircraft = phoenix.Vehicles.Single();
            GeoSite phoenixBase = phoenix.Sites.First();
            GeoCharacter soldier = aircraft.Characters.First();

            // The aircraft's rows come first; a row's transfer menu lists the other container at its site.
            string toBase = session.Run("click RosterButton", "wait 10", "click TransferButton", "wait 5", "screen",
                "click TransferActionMenuElement(Clone)", "wait 5", "screen");
            Assert.Contains("TransferActionMenuElement(Clone) \"Phoenix Base Alpha\"", toBase);
            Assert.Contains($"\"{soldier.DisplayName}\" \"Phoenix Base Alpha\"", toBase);
            // The soldier must be in the base's collection and gone from the aircraft's, so a
            // transfer that copies instead of moving fails here.
            Assert.Contains(soldier, phoenixBase.Characters);
            Assert.DoesNotContain(soldier, aircraft.Characters);

            // A second transfer through the other row's button brings the soldier back aboard
            // before the vehicle steps begin.
            session.Run("click TransferButton#2", "wait 5", "click TransferActionMenuElement(Clone)", "wait 5", "click CloseButton", "wait 5");
            Assert.Contains(soldier, aircraft.Characters);

            // Two ground vehicles are made and put at the base.
            session.RunUntil("Geoscape UI State: GeoAssetDeployment", "click ManufacturingButton", "wait 3", "click VehiclesFilterButton", "wait 3",
                "click AddToQueueButton", "wait 3", "click AddToQueueButton", "wait 3", "click GeoscapeButton", "wait 3", "click PauseTimeButton");
            session.RunUntil("Geoscape UI State: GeoAssetDeployment", "click DeployInBaseButton", "wait 3", "click PauseTimeButton");
            session.Run("click DeployInBaseButton", "wait 3");
            GeoCharacter[] vehicles = phoenix.GroundVehicles.ToArray();
            // Counting with the Contains method group checks that both manufactured vehicles sit
            // in the base's characters, whatever other characters are there.
            Assert.Equal(2, vehicles.Count(phoenixBase.Characters.Contains));

            // The first goes aboard (3 of the aircraft's 6 places); the second finds no room and stays.
            string refused = session.Run("click Button", "wait 5", "click VehiclesTab", "wait 10", "click TransferButton", "wait 5",
                "click TransferActionMenuElement(Clone)", "wait 5", "click TransferButton#2", "wait 5",
                "point TransferActionMenuElement(Clone)/ErrorTooltip", "wait 30", "screen", "click TransferActionMenuElement(Clone)", "wait 5");
            // Exactly one vehicle moved and one stayed, so the second transfer was refused and not
            // half applied.
            Assert.Equal(1, vehicles.Count(aircraft.Characters.Contains));
            Assert.Equal(1, vehicles.Count(phoenixBase.Characters.Contains));
            // The greyed entry for the aircraft carries its occupancy label, and the pointer held
            // on its ErrorTooltip for 30 waits brings up the refusal text.
            Assert.Contains("TransferActionMenuElement(Clone) \"Manticore 1 [5/6]\" (greyed)", refused);
            Assert.Contains("\"No room for another vehicle\"", refused);
        }
    }
}
