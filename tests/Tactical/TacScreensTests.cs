/*
 * Each test opens its own PlayerSession, drives a battle with scripted keys, clicks, waits and
 * screen dumps, and then checks both the printed log and the live actors and stats. The session
 * sits in a using block, so it is disposed when the test ends. The EngineLoop collection makes
 * xUnit run these tests one after another rather than in parallel. LastState reads the last
 * "Entering UI state" line to tell which screen is open, while Level and Soldier look up the
 * current level and its actors after each Run. One test works on bare stats and never starts a
 * session.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Base.Core;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View.ViewControllers;
using PhoenixPoint.Tactical.View.ViewModules;
using Tests.Common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Tactical
{
    /// <summary>The battle's screens and keys, played from the player on the flat battle.</summary>
    [Collection("EngineLoop")]
    public class TacScreensTests
    {
        /// <summary>
        /// This is not cached: it is resolved again on every use, so a level brought back by a
        /// restart or load is the one read.
        /// </summary>
        private static TacticalLevelController Level => GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();

        /// <summary>
        /// Single throws and fails the test when no actor, or more than one, has the name.
        /// </summary>
        private static TacticalActor Soldier(string name) => Level.Map.GetActors<TacticalActor>(null).Single(a => a.name == name);

        /// <summary>The UI state that the lines' output last entered.</summary>
        private static string LastState(string output) =>
            Regex.Matches(output, @"Entering UI state (\w+)").Last().Groups[1].Value;

        [Fact]
        public void ThePauseScreenSavesAndItsRestartLoadsTheRestartSave()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // Escape opens the pause screen, then the save dialog, a new slot and its
            // confirmation; RunUntil waits for the write to finish before the screen dump.
            string saved = session.RunUntil("Accessing Flat_01_01_0001.zsav in mode Write: completed successfully!",
                "key escape", "wait 5", "click SaveButton", "wait 5", "click NewSaveButton", "wait 5", "click Yes") + session.Run("wait 5", "screen");
            Assert.Contains("Accessing Flat_01_01_0001.zsav in mode Write: completed successfully!", saved);
            // The quoted name in the screen dump shows the new save in the list.
            Assert.Contains("\"Flat_01_01_0001\"", saved);

            // The restart is awaited up to Phoenix's first turn; the log must show the restart
            // save loading, not the one just written.
            string restarted = session.RunUntil("Changing turn to \"Phoenix\" | Turn 1", "click CloseButton", "wait 5", "click RestartButton")
                + session.Run("wait 5");
            Assert.Contains("SAVE OPERATION:Loading game... CurrentRestart_01_01_0001", restarted);
            // After the restart the battle is back at a selected soldier.
            Assert.Equal("UIStateCharacterSelected", LastState(restarted));
        }

        [Fact]
        public void ATacticalCutscenePlaysItsAssSubtitlesInTurnWithTheirStylesAndEscapeSkipsIt()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // Twenty frames bring up the first subtitle; sixty more reach the second.
            string playing = session.Run("play_tactical_cutscene placeholderasscutscene", "wait 20", "screen");
            Assert.Contains("\"The signal came from the south.\"", playing);
            Assert.Equal("UIStateTacticalCutscene", LastState(playing));
            Assert.Contains("\"We leave at dawn.\"", session.Run("wait 60", "screen"));
            // activeInHierarchy drops hidden copies of the same text, so Single sees only the line
            // on screen.
            UnityEngine.UI.Text whisper = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Single(t => t.text == "We leave at dawn." && t.gameObject.activeInHierarchy);
            Assert.Equal((UnityEngine.FontStyle.Italic, 36), (whisper.fontStyle, whisper.fontSize));
            // The style's alignment 2 is the bottom centre.
            Assert.Equal(UnityEngine.TextAnchor.LowerCenter, whisper.alignment);

            // Escape skips the cutscene and returns to the selected soldier.
            Assert.Equal("UIStateCharacterSelected", LastState(session.Run("key escape", "wait 10")));
        }

        [Fact]
        public void ReloadTakesTheBackpackMagazinePaysItsCostAndFillsTheRifle()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // The burst is fired first so the rifle has room for a reload: f picks the shot, the
            // confirmation fires it, 200 frames let it end, and escape leaves targeting.
            session.Run("key f", "wait 10", "click ConfirmationAbilityButton", "wait 200", "key escape", "wait 5");
            TacticalActor soldier = Soldier("Soldier_1");
            Assert.Equal(27, soldier.Equipments.SelectedEquipment.CommonItemData.CurrentCharges);
            // The action points are read before the reload so that its cost can be measured.
            float actionPoints = soldier.CharacterStats.ActionPoints.Value.EndValue;

            string output = session.Run("key r", "wait 20");
            // The backpack magazine is used up as an item, not just emptied.
            Assert.Contains("Item AssaultRifle_AmmoClip_ItemDef destroyed on Soldier_1", output);
            Assert.Equal(30, soldier.Equipments.SelectedEquipment.CommonItemData.CurrentCharges);
            // The reload costs a quarter of the soldier's action points.
            Assert.Equal(actionPoints - soldier.CharacterStats.ActionPoints.Max.EndValue / 4, soldier.CharacterStats.ActionPoints.Value.EndValue);
        }

        [Fact]
        public void ReloadWithAPartlyFilledBackpackMagazineLoadsItsChargesOnce()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // This is the same opening burst as the previous test, which leaves the rifle at 27.
            session.Run("key f", "wait 10", "click ConfirmationAbilityButton", "wait 200", "key escape", "wait 5");
            TacticalActor soldier = Soldier("Soldier_1");
            ((TacticalItem)soldier.Inventory.Items.Single()).CommonItemData.ModifyCharges(-29, false);

            session.Run("key r", "wait 20");
            // The rifle's 27 rounds plus the one charge left in the magazine make 28; the
            // magazine's charges are counted only once.
            Assert.Equal(28, soldier.Equipments.SelectedEquipment.CommonItemData.CurrentCharges);
        }

        [Fact]
        public void TheEquipmentPanelShowsTheSelectedWeaponsDamage()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // A bare panel is built in code, with named children and their components, before
            // UIModuleEquipment is added to it.
            GameObject panel = new GameObject("Equipment");
            void Child(string name, params System.Type[] components) => new GameObject(name, components).transform.SetParent(panel.transform);
            Child("DamageTypeIcon", typeof(Image));
            Child("DamageValue", typeof(Text));
            Child("RangeValue", typeof(Text));
            Child("WeaponName", typeof(Text));
            Child("WeaponIcon", typeof(Image), typeof(Button));
            Child("DisabledIcon");
            Child("PassiveAbilitiesPanel", typeof(PassiveAbilitiesController));
            // Reflection sets the private _passiveAbilities field to an empty array, so the
            // controller holds no ability objects when the equipment is set.
            typeof(PassiveAbilitiesController).GetField("_passiveAbilities", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(panel.GetComponentInChildren<PassiveAbilitiesController>(), new GameObject[0]);

            // The module is added only after every child exists, and then it is given the first
            // soldier.
            panel.AddComponent<UIModuleEquipment>().SetEquipment(Soldier("Soldier_1"));
            // The rifle's damage keyword is 30.
            Assert.Equal("30", panel.transform.Find("DamageValue").GetComponent<Text>().text);
        }

        [Fact]
        public void TheEndTurnKeyPutsTheSoldierOnStandByUntilHisNextTurn()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // x opens the stand-by choice, and the screen dump shows its label.
            string selected = session.Run("key x", "wait 10", "screen");
            Assert.Contains("\"Stand by\"", selected);

            string output = session.Run("click ConfirmationAbilityButton", "wait 30");
            // Confirming applies the status in the player's turn, before the aliens act.
            Assert.Contains("StandBy_StatusDef applied to Soldier_1", output);

            // The alien's AI thinks in slices of real time: its turn ends when it is done.
            string nextTurn = session.RunUntil("Changing turn to \"Phoenix\" | Turn 2", "key backspace");
            Assert.Contains("Changing turn to \"Phoenix\" | Turn 2", nextTurn);
            Assert.Contains("StandBy_StatusDef unapplied from Soldier_1", nextTurn);
            // The flag on the live actor must also be cleared, not just the log line.
            Assert.False(Soldier("Soldier_1").IsOnStandBy);
        }

        [Fact]
        public void TheSelectedSoldiersPortraitAndItsKeyOpenHisStatus()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // Clicking the selected soldier's portrait slot opens his status screen.
            string fromPortrait = session.Run("click SoldierPortrait/SelectedSoldierSlot", "wait 10", "screen");
            Assert.Equal("UIStateCharacterStatus", LastState(fromPortrait));
            // Willpower's maximum is the soldier's full willpower, not the infinite one of a bare stat.
            Assert.Contains("\"120/120\" \"8/8\" \"14/14\"", fromPortrait);

            // Escape closes the screen, and i opens the same one again.
            Assert.Equal("UIStateCharacterStatus", LastState(session.Run("key escape", "wait 10", "key i", "wait 10")));
        }

        [Fact]
        public void ABattleFromTheGeoscapeShowsItsObjectiveAndTheHeadsLossLowersTheSoldiersStats()
        {
            using var session = new PlayerSession();
            // This test starts from the geoscape instead of StartBattle: a new game is begun, then
            // a scavenging mission is created at an exploration site and launched, and the test
            // waits for a selected soldier.
            session.Start();
            session.NewGame();
            string battle = session.RunUntil("Entering UI state UIStateCharacterSelected",
                "click Site_Exploration", "create_mission scavenging", "launch_mission") + session.Run("screen");
            Assert.Contains("Objectives\n  \"Eliminate all enemy units.\"", battle);

            // Forty-five damage to the head takes the head out, and its stat modifications are
            // removed as it goes.
            string headLost = session.Run("point Soldier_1", "damage Head 45", "wait 5");
            Assert.DoesNotContain("Cannot unapply stat modification", headLost);
            CharacterStats stats = Soldier("Soldier_1").CharacterStats;
            // The three stats are checked together at their values after the loss.
            Assert.Equal((9f, 4f, 0f), (stats.Endurance.Value.EndValue, stats.Willpower.Value.EndValue, stats.Perception.Value.EndValue));
        }

        [Fact]
        public void AModificationTakenBackAfterTheBaseValueChangedLeavesTheNewBaseValue()
        {
            // Base 10 with a 1.5 multiplier adds 5; at base 20 the stats re-apply it as 10, and taking it back leaves 20.
            foreach (BaseStat stat in new BaseStat[] { new BaseStat(), new StatusStat() })
            {
                // Each pass builds a new stat, so the two stat types share no modification.
                stat.Value.BaseValue = 10f;
                var modification = new StatModification(StatModificationType.Multiply, stat.Name, 1.5f, this, 0f);
                stat.AddStatModification(modification);
                stat.Value.BaseValue = 20f;
                stat.ReapplyModifications();
                Assert.Equal(30f, stat.Value.EndValue);
                // The removal must take back the re-applied 10, not the first 5.
                stat.RemoveStatModification(modification);
                Assert.Equal(20f, stat.Value.EndValue);
            }
        }

        [Fact]
        public void TheInventoryDropsTheMagazineAndTakesItBackIntoTheHands()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // b opens the inventory; clicking the magazine's slot moves it to storage, and
            // clicking it in storage drops it to the ground.
            string dropped = session.Run("key b", "wait 10",
                "click InventoryList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 15",
                "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 15",
                "click SoldierEquip/CloseButton", "wait 30");
            Assert.Contains("Dropping Item: AssaultRifle_AmmoClip_ItemDef to ground from inventory menu.", dropped);
            TacticalActor soldier = Soldier("Soldier_1");
            // The backpack is empty once the magazine is on the ground.
            Assert.Empty(soldier.Inventory.Items);

            // The dropped magazine now sits in storage slot 2, and clicking ready slot 3 puts it
            // in the ready list.
            string taken = session.Run("key b", "wait 10",
                "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 15",
                "click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 15",
                "click SoldierEquip/CloseButton", "wait 30");
            Assert.Contains("Adding Item: AssaultRifle_AmmoClip_ItemDef to ready list of actor Soldier_1 from inventory menu.", taken);
            // The magazine is now among the equipped items, not in the backpack.
            Assert.Contains(soldier.Equipments.Items, i => i.ItemDef.name == "AssaultRifle_AmmoClip_ItemDef");
        }

        [Fact]
        public void AShotIsAimedAndFiredFromTheFirstPersonViewAndTheVolleyTakesTwoPoints()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // v switches to the first-person free camera.
            Assert.Equal("UIStateFreeCam", LastState(session.Run("key v", "wait 20")));
            // Return fires at the target in view, and 200 frames let the burst land.
            string fired = session.Run("key return", "wait 200");
            Assert.Contains("Ability Shoot_AbilityDef of type ShootAbility activated by Soldier_1", fired);
            Assert.Contains("Applying damage 25 HP + 0 ARM to actor \"Crabman_3\"", fired);
            // The log must show no null or cast exception while the shot runs.
            Assert.DoesNotContain("NullReferenceException", fired);
            Assert.DoesNotContain("InvalidCastException", fired);

            // The shooting ability's alternate button opens the volley's multi-target selection.
            Assert.Equal("UIStateFirstPersonMultiTargetSelection", LastState(session.Run("key escape", "wait 5", "key f",
                "wait 10", "key q", "wait 10", "click AlternateAbilityButton", "wait 20")));
            // Each press picks one point; the press after the second fires.
            Assert.DoesNotContain("Ability Volley_AbilityDef", session.Run("key return", "wait 10", "key return", "wait 10"));
            // The third press fires the volley after its two points.
            string volley = session.Run("key return", "wait 10");
            Assert.Contains("Ability Volley_AbilityDef of type ShootAbility activated by Soldier_1", volley);
        }
    }
}
