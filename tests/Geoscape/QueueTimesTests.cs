/*
 * Checks the time-left texts on the research and manufacturing queues, on the map's agenda tracker
 * and, after a language switch, in their German form. A second test checks the scrap screen's
 * armour filter tooltip once a helmet has been put in storage. Both tests drive a fresh session by
 * clicks and read its screen dumps.
 */
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class QueueTimesTests
    {
        [Fact]
        public void TheResearchAndManufacturingQueuesAndTheAgendaTrackerShowTheTimeLeft()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.Run("click ExitButton", "wait 3");
            string research = session.Run("click ResearchButton", "wait 5", "click AddToQueueButton", "wait 5", "screen");
            // The research queued by AddToQueueButton is Alien Biology, and its three hours left
            // read "0d 3h".
            Assert.Contains("ResearchQueueItem CurrentResearch \"Alien Biology\" \"0d 3h\"", research);

            // The Manticore is made first; the Medkit after it waits in the queue, and both stay listed.
            string manufacturing = session.Run("click ManufacturingButton", "wait 5", "click EquipmentFilterButton", "wait 5",
                "click AddToQueueButton", "wait 5", "click AddToQueueButton#2", "wait 5", "screen");
            Assert.Contains("GeoManufactureQueueItem CurrentItem \"Manticore\" \"0d 2h\"", manufacturing);
            Assert.Contains("GeoManufactureQueueItem GeoManufacturingItemQueueElementPrefab \"Medkit\" \"0d 2h\"", manufacturing);

            string map = session.Run("click GeoscapeButton", "wait 5", "screen");
            // The map's tracker drops the day part and shows only the hours.
            Assert.Contains("\"3h\" \"Alien Biology\"", map);
            Assert.Contains("\"2h\" \"Manticore\"", map);

            string german = session.Run("set_language German", "click ResearchButton", "wait 5", "screen");
            // Switching the language alone changes both the research name and the day and hour
            // units.
            Assert.Contains("ResearchQueueItem CurrentResearch \"Alienbiologie\" \"0 T 3 h\"", german);
        }

        [Fact]
        public void AHelmetPutInStorageIsArmourOnTheScrapScreensFilter()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The clicks move the item in armour slot 2 into storage slot 4, then Escape leaves
            // the soldier screen.
            session.Run("click ExitButton", "wait 3", "click Button", "wait 10", "click ArmorList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 10",
                "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 4", "wait 10", "key escape", "wait 5");
            string scrap = session.Run("click ManufacturingButton", "wait 5", "click ScrapModeButton", "wait 5",
                "point ArmorFilterButton", "wait 30", "screen");
            // Pointing at the filter for 30 waits raises its tooltip, which must name armour and
            // must not report the storage as empty.
            Assert.Contains("\"Show armour\"", scrap);
            Assert.DoesNotContain("\"No armour in storage\"", scrap);
        }
    }
}
