/*
 * Tests the replenish screen shown when soldiers return from battle missing equipment. One test
 * pays to refill a used magazine, another shows a magazine Phoenix cannot afford greyed out, and a
 * third refuses manufacture when storage is full. The first two play full games through
 * PlayerSession. The third builds a bare geoscape level and calls CanManufacture directly. Phoenix
 * is read from the current level at each use, so it always belongs to the level running at that
 * moment.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing;
using Tests.Common;
using Tests.Geoscape;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class ReplenishTests
    {
        /// <summary>
        /// Read again on every access rather than stored, because the current level changes between
        /// the geoscape and a battle.
        /// </summary>
        private static GeoPhoenixFaction Phoenix => GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction;

        [Fact]
        public void ASoldierBackWithoutTheMagazineHeReloadedFromIsShownOnTheReplenishScreenAndItsRefillIsPaidAndEquipped()
        {
            using var session = new PlayerSession();
            session.Start();
            // The stored rifles' magazine is scrapped from the equip screen, so the storage holds no spare.
            session.NewGame("click GameOptionToggle");
            // Scrapping the stored magazine first leaves no spare, so the refill has to be
            // manufactured and paid for.
            session.RunUntil("Entering UI state UIStateCharacterSelected",
                "click Button", "wait 5", "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 10",
                "click ScrapItemArea", "wait 10", "click ScrapButton", "wait 10", "click CloseButton", "wait 5",
                "click Site_Exploration", "create_mission scavenging", "launch_mission");
            // Soldier_1 shoots and reloads from his backpack; the second soldier kills the crabman.
            string back = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "key f", "wait 10",
                "click ConfirmationAbilityButton", "wait 200", "key escape", "wait 5", "key r", "wait 20", "click NextSoldierButton", "wait 5",
                "key f", "wait 10", "click ConfirmationAbilityButton", "wait 200", "click ContinueButton") + session.Run("click ContinueButton", "wait 30");
            // The returning soldier with an empty inventory is the one who reloaded; First throws
            // if there is none.
            GeoCharacter soldier = Phoenix.Vehicles.First().Characters.First(c => c.InventoryItems.Count == 0);

            Assert.Contains("Geoscape UI State: Replenish", back);
            string screen = session.Run("screen");
            // The replenish header for that soldier must show his display name.
            Assert.Contains($"ReplenishSoldierHeader(Clone) \"2\" \"{soldier.DisplayName}\"", screen);
            float materials = Phoenix.Wallet[ResourceType.Materials].Value;

            string replenished = session.Run("click ReplenishAllButton", "wait 5", "click OkButton", "wait 5");
            // The refill costs exactly 10 materials, and the magazine ends up as his only item.
            Assert.Equal(materials - 10f, Phoenix.Wallet[ResourceType.Materials].Value);
            Assert.Equal("AssaultRifle_AmmoClip_ItemDef", soldier.InventoryItems.Single().ItemDef.name);
            Assert.Contains("Geoscape UI Exit State: Replenish", replenished);
            Assert.DoesNotContain("NullReferenceException", back + screen + replenished);
        }

        [Fact]
        public void AMagazineThatPhoenixCannotAffordStaysPreferredAndIsShownGreyedOnTheReplenishScreen()
        {
            using var session = new PlayerSession();
            session.Start();
            // Legend starts with 150 materials and no storage; the training facility takes them all, and an ambush has no crate.
            session.NewGame("click Difficulty4", "click GameOptionToggle");
            string layout = session.Run("click PhoenixBasesButton", "wait 5", "screen");
            // The first slot labelled BUILD on the base layout is used for the new facility.
            string slot = Regex.Match(layout, @"(Slot_\d_\d) ""BUILD""").Groups[1].Value;
            // The build must spend every material, which the next line asserts, so the magazine
            // cannot be afforded later.
            session.Run($"click {slot}", "click BuildFacility3", "key escape", "wait 5");
            Assert.Equal(0f, Phoenix.Wallet[ResourceType.Materials].Value);

            string back = session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", "create_mission ambush", "launch_mission")
                + session.RunUntil("Geoscape UI State: UIStateGeoModal", "key f", "wait 10", "click ConfirmationAbilityButton", "wait 200",
                    "key escape", "wait 5", "key r", "wait 20", "win", "wait 30", "click ContinueButton")
                + session.Run("click ContinueButton", "wait 30", "screen");
            Assert.Contains("Geoscape UI State: Replenish", back);
            // No loadout warning may be logged, so the magazine stays in the soldier's preferred
            // loadout. The ambush must also not fail for lack of crate deploy data.
            Assert.DoesNotContain("preferred loadout", back);
            Assert.DoesNotContain("does not have valid ResourceCratesDeployInfos", back);
            Assert.Contains("GeoManufacturingItemListPrefab(Clone) \"Assault rifle magazine\" \"2\" \"10\"", back);
            // Exactly one manufacturing row is shown, and it is for the magazine.
            GeoManufactureItem row = Object.FindObjectsOfType<GeoManufactureItem>().Single();
            Assert.Equal("AssaultRifle_AmmoClip_ItemDef", row.ItemDef.name);
            // The row is refused for lack of resources, and its disabled icon is shown.
            Assert.Equal(ItemManufacturing.ManufactureFailureReason.NotEnoughResources, row.ManufactureState);
            Assert.True(row.DisabledItemIcon.enabled);
        }

        [Fact]
        public void AnItemThatTakesNoHandsIsRefusedForWantOfSpaceWhenTheStorageIsFull()
        {
            using var geoscape = new GeoscapeLevel();
            // A faction without a base has no storage; a mounted gun takes a storage place but no hand.
            geoscape.Level.Map = geoscape.Level.gameObject.AddComponent<GeoMap>();
            GeoFaction faction = geoscape.CreateFaction("Phoenix");
            var gun = ScriptableObject.CreateInstance<ItemDef>();
            gun.StorageUsed = 1;
            gun.HandsToUse = 0;
            // The item takes one storage place, and the faction has no storage at all, so space is
            // the reason it is refused.
            Assert.Equal(ItemManufacturing.ManufactureFailureReason.NotEnoughSpace, gun.CanManufacture(faction));
        }
    }
}
