/*
 * Checks through a full session that moving a rifle from storage onto a soldier and back leaves
 * the storage exactly as it began. Stored renders the Phoenix faction's storage as a comparable
 * string, which is read before the round trips and again after each one.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class MagazineTests
    {
        private static GeoPhoenixFaction Phoenix => GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction;

        /// <summary>
        /// Each entry gives name, count and loaded magazines, and items without ammo data count as
        /// 0 loaded; for example, the stored clip reads "AssaultRifle_AmmoClip_ItemDef x1 (0
        /// loaded)".
        /// </summary>
        private static string Stored() => string.Join(", ", Phoenix.ItemStorage.Items.Values
            .Select(i => $"{i.ItemDef.name} x{i.CommonItemData.Count} ({i.CommonItemData.Ammo?.LoadedMagazines.Count ?? 0} loaded)"));

        [Fact]
        public void ARifleTakenFromTheStoredStackLoadsTheStoredMagazineAndPutBackLeavesTheStorageAsItWas()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            string before = Stored();
            Assert.Equal("AssaultRifle_AmmoClip_ItemDef x1 (0 loaded), AssaultRifle_WeaponDef x2 (0 loaded)", before);

            // Two round trips show that the exchange can repeat: the second must start from, and
            // restore, the same storage as the first.
            for (int trip = 0; trip < 2; trip++)
            {
                string taken = session.Run("click Button", "wait 5", "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10",
                    "click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10", "screen");
                // The rifle came empty and took the one stored magazine: only the other rifle is left.
                Assert.Contains("\"Storage 1/50\"", taken);
                Assert.Contains("\"Ammo capacity\" \"30/30\"", taken);
                // The same two slots are clicked in reverse order to put the rifle back before the
                // screen is closed.
                session.Run("click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10",
                    "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10", "click CloseButton", "wait 5");
                Assert.Equal(before, Stored());
            }
        }
    }
}
