/*
 * Plays an ambush from a new game in which a soldier is killed before the win, then checks the
 * geoscape ambush outcome modal. The modal must appear without exceptions and must not say "No
 * items", and its rewards list must hold exactly the dead soldier's gear. Most assertions read the
 * text the session returns. The active RewardsController is found among the scene's objects
 * afterwards to read which item defs it lists.
 */
using System.Linq;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.View.ViewControllers.Modal;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class RewardsTests
    {
        [Fact]
        public void AnAmbushWonAfterASoldierDiedListsHisRecoveredItemsInItsOutcome()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", "create_mission ambush", "launch_mission");
            session.RunUntilTheCameraStands();
            // Damage 1000 kills Soldier_1 before the win. The three runs are joined so that the
            // hover text from the final screen dump lands in the same string as the outcome log.
            string outcome = session.Run("point Soldier_1", "damage 1000", "wait 30")
                + session.RunUntil("Geoscape UI State: UIStateGeoModal GeoAmbushOutcome", "win", "wait 30", "click ContinueButton")
                + session.Run("wait 5", "point TacUI_UIInventoryList_ItemSlotPrefab(Clone)#4", "wait 10", "screen");
            Assert.Contains("Geoscape UI State: UIStateGeoModal GeoAmbushOutcome", outcome);
            Assert.DoesNotContain("Exception", outcome);
            Assert.DoesNotContain("\"No items\"", outcome);
            // The dead soldier's armour, rifle and magazines, one entry each; hovering one names it.
            RewardsController rewards = Object.FindObjectsOfType<RewardsController>().Single(r => r.gameObject.activeInHierarchy);
            // Sorting the def names lets the assertion ignore slot order. Single fails if a
            // rewards screen other than the active one were matched.
            string[] items = rewards.RewardsScrollList.GetComponentsInChildren<UIInventorySlot>().Select(s => s.Item.ItemDef.name).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "AssaultRifle_AmmoClip_ItemDef", "AssaultRifle_WeaponDef", "Soldier_Head_ItemDef", "Soldier_Legs_ItemDef", "Soldier_Torso_ItemDef" }, items);
            // The magazine's name comes from hovering the fourth slot clone before the last screen
            // dump.
            Assert.Contains("\"Assault rifle magazine\"", outcome);
        }
    }
}
