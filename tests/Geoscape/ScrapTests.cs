/*
 * Exercises manufacturing's scrap mode on the items a new game keeps in storage. The first test
 * reads the scrap list, queues one entry, scraps everything queued, and checks the materials
 * wallet and what is left in storage. The second queues three times and reopens scrap mode to
 * confirm that queued items are no longer offered.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class ScrapTests
    {
        /// <summary>
        /// Read through a property so every use gets the level that is current at that moment.
        /// </summary>
        private static GeoLevelController Level => GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

        [Fact]
        public void TheStoredRiflesAndMagazineAreListedForScrapAndTheScrappedMagazinePaysItsMaterials()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");

            // ExitButton leaves the opening screen before manufacturing is opened and switched to
            // scrap mode.
            string scrap = session.Run("click ExitButton", "wait 5", "click ManufacturingButton", "wait 5", "click ScrapModeButton", "wait 5", "screen");
            Assert.Contains("GeoManufactureItem GeoManufacturingItemListPrefab(Clone) \"Assault rifle magazine\" \"1\" \"5\" \"1\"", scrap);
            Assert.Contains("GeoManufactureItem GeoManufacturingItemListPrefab(Clone) \"Assault Rifle\" \"0\" \"0\" \"2\"", scrap);

            string scrapped = session.Run("click AddToQueueButton", "wait 10", "click ScrapAllButton", "wait 5", "click Yes", "wait 10");
            Assert.DoesNotContain("Exception", scrapped);
            // The materials total is compared exactly as a float, so any change to what scrapping
            // pays shows up here.
            Assert.Equal(305f, Level.PhoenixFaction.Wallet[ResourceType.Materials].Value);
            // Joining every stored entry as "name xCount" means any leftover magazine entry, or an
            // extra item, makes the string differ.
            Assert.Equal("AssaultRifle_WeaponDef x2", string.Join(", ", Level.PhoenixFaction.ItemStorage.Items.Values
                .Select(i => $"{i.ItemDef.name} x{i.CommonItemData.Count}")));
        }

        [Fact]
        public void EverythingQueuedForScrapIsNotListedAgainWhenScrapModeIsReopened()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");

            session.Run("click ExitButton", "wait 5", "click ManufacturingButton", "wait 5", "click ScrapModeButton", "wait 5");
            string reopened = session.Run("click AddToQueueButton", "wait 5", "click AddToQueueButton", "wait 5", "click AddToQueueButton", "wait 5",
                "click ScrapModeButton", "wait 5", "screen");
            Assert.DoesNotContain("GeoManufacturingItemListPrefab(Clone) \"Assault Rifle\"", reopened);
            Assert.DoesNotContain("GeoManufacturingItemListPrefab(Clone) \"Assault rifle magazine\"", reopened);
        }
    }
}
