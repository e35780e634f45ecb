/*
 * Plays a new game's first base through a PlayerSession and checks the base screen's printed
 * output. One test builds living quarters on a free slot and lets time pass until they are built.
 * Another places a soldier in the training facility and lets him gain a level. A third fills a
 * facility roster row by hand and expects an injured soldier, placed in no slot, to show as
 * injured. Each timed test speeds up geoscape time and runs frames so that days pass.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Base.Core;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using Tests.Common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class BaseTests
    {
        [Fact]
        public void TheBaseScreenShowsTheStartingFacilitiesBuildsLivingQuartersOnAFreeSlotAndClosesToTheMap()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // Opens the base layout from the geoscape. The screen dump lists facilities, slots and
            // resources.
            string layout = session.Run("click PhoenixBasesButton", "wait 5", "screen");
            Assert.Contains("Geoscape UI State: PXBaseLayout", layout);
            Assert.Contains("\"Training Facility\"", layout);
            Assert.Contains("\"Vehicle Bay\"", layout);
            Assert.Contains("\"Power\" \"13/15\"", layout);
            Assert.Contains("\"ROCK\"", layout);
            // Takes the first slot offered for building, for example Slot_1_2, so that the test
            // follows whichever slot the layout leaves free.
            string slot = Regex.Match(layout, @"(Slot_\d_\d) ""BUILD""").Groups[1].Value;

            // Pointing at each option shows its description. Clicking BuildFacility1 orders Living
            // Quarters on the chosen slot.
            string building = session.Run($"click {slot}", "point BuildFacility2", "screen", "point BuildFacility1", "screen", "click BuildFacility1", "screen");
            Assert.Contains("\" \"Room for fifty items and sixteen soldiers at the base.\"", building);
            Assert.Contains($"{slot} \"BUILD\" \"Living Quarters\" \"Room for eight more soldiers at the base.\" \"1\" \"2\" \"120\"", building);
            // The slot now shows the quarters under construction, with two days to go.
            Assert.Contains($"{slot} \"Living Quarters\" \"UNDER CONSTRUCTION\" \"2d\"", building);

            // Back on the map the materials are paid; two days later the quarters are built and house eight more.
            string map = session.Run("click GeoscapeButton", "wait 2", "screen");
            Assert.Contains("\"300 [+18]\" \"180 [+0]\"", map);
            // Living space before the quarters are done: 2 of 16.
            Assert.Contains("\"2/16\"", map);
            // At speed 100, 200 unpaused frames pass more than the two days. Time is paused again
            // before the screen is read.
            string built = session.Run("geo_speed 100", "click PauseTimeButton", "wait 200", "click PauseTimeButton", "screen",
                "click PhoenixBasesButton", "wait 2", "screen", "key escape", "wait 2");
            // 16 + 8 = 24 once the quarters are built.
            Assert.Contains("\"2/24\"", built);
            // With carriage returns removed, the line must end right after the name, so the
            // construction text is gone.
            Assert.Contains($"{slot} \"Living Quarters\"\n", built.Replace("\r", ""));
            // Escape leaves the base screen for the map with the aircraft selected.
            Assert.Equal("Geoscape UI State: VehicleSelected", GeoScreensTests.LastState(built));
            // No stack frame from the game's own code may appear in the output.
            Assert.DoesNotContain("at PhoenixPoint.", built);
        }

        [Fact]
        public void ASoldierPlacedInTheTrainingFacilitysSlotTrainsThereAndGainsALevelAsTimePasses()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            string roster = session.Run("click PhoenixBasesButton", "wait 5", "click UserSlotsButton", "wait 2", "screen");
            Assert.Contains("Geoscape UI State: PhoenixFacilityRosterAssignment", roster);
            // The first roster row, whose text before the first space is the object to click.
            string row = Regex.Match(roster, @"(\S*RosterItem 0) .*").Value;
            // The soldier starts outside the training facility.
            Assert.DoesNotContain("Training Facility", row);

            // Places that soldier through a click on his row, then returns to the map with Escape.
            string assigned = session.Run($"click {row.Split(' ')[0]} 0", "wait 2", "screen", "key escape", "wait 2");
            Assert.Contains("\"Training Facility\"", Regex.Match(assigned, @"\S*RosterItem 0 .*").Value);
            Assert.Equal("Geoscape UI State: VehicleSelected", GeoScreensTests.LastState(assigned));
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The base's assignment cache must hold exactly the one soldier just placed, and
            // Single fails otherwise.
            GeoCharacter soldier = level.PhoenixFaction.Bases.Single().AssignmentCache.Keys.Single();
            Assert.Equal(1, soldier.LevelProgression.Level);

            // Two days and more at 2 experience an hour take him past the 100 that level 2 asks.
            string trained = session.Run("geo_speed 100", "click PauseTimeButton", "wait 200", "click PauseTimeButton",
                "click PhoenixBasesButton", "wait 2", "click UserSlotsButton", "wait 2", "screen");
            Assert.Contains("\"Training Facility\"", Regex.Match(trained, @"\S*RosterItem 0 .*").Value);
            // The same soldier object has reached level 2 without any further click.
            Assert.Equal(2, soldier.LevelProgression.Level);
            Assert.DoesNotContain("at PhoenixPoint.", trained);
        }

        [Fact]
        public void AnInjuredSoldierInNoFacilitySlotIsShownInjuredOnAFacilitysRoster()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // A facility with a soldier-using component, taken from the single base.
            UseSoldiersFacilityComponent facility = level.PhoenixFaction.Bases.Single().Layout.QueryFacilitiesWithComponent<UseSoldiersFacilityComponent>(true).First();
            GeoCharacter soldier = level.PhoenixFaction.Soldiers.First();
            // One point below maximum health is enough to be injured.
            soldier.Health.Set(soldier.Health.Max - 1);

            // The roster's row for the soldier, as the roster module's Init gives it the soldier and the facility.
            var row = new GameObject("RosterSlot").AddComponent<FacilityRosterSlot>();
            // Fields that the row would otherwise carry are filled here by hand.
            row.CharacterStatusText = new GameObject("CharacterStatusText").AddComponent<Text>();
            row.InjuredStatusText = new LocalizedTextBind("Injured", true);
            row.ReadyStatusText = new LocalizedTextBind("Ready", true);
            // Both the character and the private facility field are set by reflection.
            // UpdateStatus then reads them to pick the status text.
            typeof(FacilityRosterSlot).GetProperty(nameof(FacilityRosterSlot.Character)).SetValue(row, soldier);
            typeof(FacilityRosterSlot).GetField("_soldierComponent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(row, facility);
            row.UpdateStatus();
            // The injured soldier gets the Injured text rather than Ready.
            Assert.Equal("Injured", row.CharacterStatusText.text);
        }
    }
}
