/*
 * Drives the geoscape roster through scripted player commands and checks both the printed screen
 * text and the live game objects behind it. Each test opens its own PlayerSession and starts a new
 * game with GameOptionToggle clicked. It then reads the Phoenix faction's first aircraft to learn
 * which soldiers the screens should name. The Phoenix property looks the faction up from whichever
 * level is current each time it is read, so it also works after a mission returns to the geoscape.
 * Assertions pair screen-dump substrings with checks on GeoCharacter or storage state, so a UI
 * action passes only if it changes both.
 */
using System;
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    /// <summary>
    /// Putting every test in the EngineLoop collection stops xUnit from running them in parallel
    /// with one another, since they all drive the same engine and its current level.
    /// </summary>
    [Collection("EngineLoop")]
    public class RosterTests
    {
        private static GeoPhoenixFaction Phoenix => GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction;

        [Fact]
        public void TheRosterListsTheSquadAndARowOrACrewSlotOpensTheSoldiersStatus()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The squad is read before any screen opens; its order is the order the roster rows
            // are expected to follow, so row 1 below must be squad[1].
            GeoCharacter[] squad = Phoenix.Vehicles.First().Characters.ToArray();

            string roster = session.Run("click RosterButton", "wait 10", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoRoster", roster);
            Assert.Contains($"\"{squad[0].DisplayName}\" \"Manticore 1\" \"Ready\"", roster);
            Assert.Contains($"\"{squad[1].DisplayName}\" \"Manticore 1\" \"Ready\"", roster);

            // GeoRosterItem 1 picks the second row, so the status screen must name squad[1];
            // clicking CloseButton inside the same run puts the exit state line into this output.
            string status = session.Run("click GeoRosterItem 1", "wait 10", "screen", "click CloseButton", "wait 5");
            Assert.Contains($"CharacterStatus\n  \"{squad[1].DisplayName}\" \"1\" \"Assault\" \"120/120\"", status);
            Assert.Contains("Geoscape UI Exit State: GeoCharacterStatus", status);

            // The roster is reopened and entered through CharInfoButton rather than a row, and
            // that path must show the first crew member, squad[0].
            string crew = session.Run("click RosterButton", "wait 10", "click CharInfoButton", "wait 5", "screen", "click CloseButton", "wait 5");
            Assert.Contains($"CharacterStatus\n  \"{squad[0].DisplayName}\"", crew);
            // Joining all three outputs lets one check cover every step for exceptions.
            Assert.DoesNotContain("Exception", roster + status + crew);
        }

        [Fact]
        public void ACrewSlotOpensEquipWhereAStoredRifleGoesToTheSoldierAndBackAndCustomizationChangesTheFaceAndColour()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoCharacter soldier = Phoenix.Vehicles.First().Characters.First();

            // The same slot index is clicked on the storage list and then on the ready list, so
            // the soldier should end with two equipment items; the reverse clicks below return the
            // item and leave one.
            session.Run("click Button", "wait 5", "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10",
                "click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10");
            Assert.Equal(2, soldier.EquipmentItems.Count);
            session.Run("click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10",
                "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10");
            Assert.Single(soldier.EquipmentItems);

            // The face is captured before customizing so the head arrow's effect can be compared
            // afterwards.
            FaceTagDef face = soldier.Identity.FaceTag;
            string customize = session.Run("click CustomizeButton", "wait 5", "click HeadCustomization/RightArrow", "click ArmorColorCustomization/RightArrow", "wait 3",
                "click BackButton", "wait 5");
            Assert.NotNull(soldier.Identity.FaceTag);
            Assert.NotEqual(face, soldier.Identity.FaceTag);
            Assert.DoesNotContain("negative index", customize);
            Assert.Equal("Blue_CustomizationColorTagDef", soldier.Identity.PrimaryColorTag.name);
            Assert.Contains("Geoscape UI State: VehicleSelected", customize);
            // After the round trip, storage must again hold two of the item type the soldier still
            // carries, so the move neither lost nor duplicated one.
            Assert.Equal(2, Phoenix.ItemStorage.Items[soldier.EquipmentItems.First().ItemDef].CommonItemData.Count);
        }

        [Fact]
        public void AnArmourSlotRefusesTheStoredMagazineAndItsScrapLeavesTheStoredRiflesWithNoCountOnItsSlot()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoCharacter soldier = Phoenix.Vehicles.First().Characters.First();

            // The stored magazine is dropped on the helmet's slot, then scrapped.
            string equip = session.Run("click Button", "wait 5", "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 10",
                "click ArmorList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 10");
            // The helmet's slot refuses the magazine, so the armour count stays at three and the
            // head item is still among them.
            Assert.Equal(3, soldier.ArmourItems.Count());
            Assert.Contains(soldier.ArmourItems, i => i.ItemDef.name == "Soldier_Head_ItemDef");
            Assert.DoesNotContain("Could not attach addon", equip);

            // The magazine is picked from storage again, dropped on the scrap area and scrapped,
            // so only the rifles should remain.
            string scrapped = session.Run("click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 10",
                "click ScrapItemArea", "click ScrapButton", "wait 3", "screen");
            Assert.Equal(new[] { "AssaultRifle_WeaponDef x2" }, Phoenix.ItemStorage.Items.Values.Select(i => $"{i.ItemDef.name} x{i.CommonItemData.Count}"));
            // The slot the magazine left must not keep showing a "0" count.
            Assert.DoesNotContain("TacUI_UIInventoryList_ItemSlotPrefab 2 \"0\"", scrapped);
        }

        [Fact]
        public void AContainedAlienShowsThroughTheAliensTabAndIsKilledThere()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // Console commands complete the alien biology research and capture a crabman; the
            // new-research notice is then dismissed before the aliens tab is opened.
            string containment = session.Run("research complete px PX_AlienBiology", "wait 5", "geo_capture_alien crabman", "wait 5",
                "click NewResearchesButton", "wait 5", "click GeoscapeButton", "wait 5", "click Button", "wait 5",
                "click AliensTab", "wait 10", "screen");
            Assert.Contains("GeoRosterAlienContainmentItem GeoRosterItem 0 \"1\" \"Crabman\"", containment);
            Assert.Contains("\"Alien containment (1/4)\"", containment);
            Assert.Single(Phoenix.CapturedUnits);

            // Killing the contained alien must empty CapturedUnits and return to the roster state
            // rather than closing it.
            string killed = session.Run("click KillAlienButton", "wait 10");
            Assert.Empty(Phoenix.CapturedUnits);
            Assert.Contains("Geoscape UI State: UIStateGeoRoster", killed);
        }

        [Fact]
        public void AfterAWonMissionASoldierSpendsASkillPointOnWillpower()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The soldier whose shot kills the alien earns the experience of a level.
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", "create_mission scavenging", "launch_mission");
            session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "key f", "wait 10", "click ConfirmationAbilityButton", "wait 200",
                "key f", "wait 10", "click ConfirmationAbilityButton", "wait 300", "click ContinueButton");
            session.Run("click ContinueButton", "wait 10");
            GeoCharacter[] crew = Phoenix.Vehicles.First().Characters.ToArray();
            // It isn't fixed which soldier fires the killing shot, so the test finds the one at
            // level 2 and keeps its index for the click below.
            int slot = Array.FindIndex(crew, c => c.LevelProgression.Level == 2);
            Assert.True(slot >= 0, "no soldier reached level 2");
            GeoCharacter soldier = crew[slot];
            // Skill points are read before spending, so that the drop from 20 to 19 shows a single
            // point was used.
            Assert.Equal(20, soldier.Progression.SkillPoints);

            // The crew button index is slot + 1, so a soldier at slot 0 is clicked as Button#1.
            string progression = session.Run($"click Button#{slot + 1}", "wait 5", "click ProgressButton", "wait 5",
                "click IncreaseWillStatButton", "wait 3", "click CloseButton", "wait 5");
            Assert.Contains("Geoscape UI State: CharacterProgression", progression);
            Assert.Equal(19, soldier.Progression.SkillPoints);
            // One click on IncreaseWillStatButton raises Will from its start to 1 at the cost of
            // the point checked above.
            Assert.Equal(1, soldier.Progression.Will);
        }

        [Fact]
        public void TheMutationScreenGivesASoldierAMutatedHead()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoCharacter soldier = Phoenix.Vehicles.First().Characters.First();
            // unlock_all_stuff makes the mutation screen usable; the new-research notice is
            // cleared, the first crew member opened, the first mutation applied, and escape closes
            // it.
            string mutate = session.Run("unlock_all_stuff", "wait 3", "click NewResearchesButton", "wait 3", "click GeoscapeButton", "wait 3",
                "click Button", "wait 5", "click MutationButton", "wait 5", "click Mutation0", "wait 3", "click MutateButton", "wait 3",
                "key escape", "wait 5");
            Assert.Contains("Geoscape UI State: UIStateMutate", mutate);
            // The mutated head must replace the soldier's head item, not be added beside it.
            Assert.Contains(soldier.ArmourItems, i => i.ItemDef.name == "MutatedHead_ItemDef");
            Assert.DoesNotContain(soldier.ArmourItems, i => i.ItemDef.name == "Soldier_Head_ItemDef");
        }
    }
}
