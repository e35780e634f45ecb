/*
 * Plays battles through a PlayerSession by sending it script commands such as click, key, point,
 * damage and wait, then checks the text those commands return and the live game objects found
 * through the Level and Actor helpers. Most tests either start a prepared battle with StartBattle
 * or start a new game and launch a mission; LaunchWithItems does the second and also equips both
 * soldiers with one given item. Some tests change defs or abilities directly on an actor before
 * the scripted steps, so the behaviour under test is the only thing that can make the assertions
 * pass. Tests in the EngineLoop collection are not run in parallel with each other under xUnit.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    /// <summary>What a battle offers beside moving and shooting: the medkit, the grenade's blast, the crate, the items of a
    /// dying alien, the located beacon, the ambush's evacuation, the battle's texts and the capture of a paralysed alien, played from the player.</summary>
    [Collection("EngineLoop")]
    public class BattleItemsTests
    {
        /// <summary>
        /// Read again on every access, so after a new level loads it returns the controller of the
        /// level that is loaded now.
        /// </summary>
        private static TacticalLevelController Level => GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();

        /// <summary>
        /// Single throws when no actor, or more than one actor, carries the name, so a duplicate
        /// spawn name fails the test here.
        /// </summary>
        private static TacticalActor Actor(string name) => Level.Map.GetActors<TacticalActor>(null).Single(a => a.name == name);

        /// <summary>
        /// A new game with the tutorial off, one of the item made for each soldier of the aircraft and moved from
        /// storage to his hands on the equipment screen, then the mission launched from the exploration site.
        /// </summary>
        private static void LaunchWithItems(PlayerSession session, string item, string mission)
        {
            // The toggle click is what turns the tutorial off before the game starts.
            session.NewGame("click GameOptionToggle");
            // Two give_item commands make one item for each of the two soldiers. The same
            // storage-to-ready pair of clicks is then repeated after NextActorButton, so the
            // second soldier is equipped exactly as the first.
            session.Run($"give_item {item}", $"give_item {item}", "click Button", "wait 5",
                "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 4", "wait 10", "click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10",
                "click NextActorButton", "wait 10",
                "click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 4", "wait 10", "click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 10",
                "click CloseButton", "wait 5");
            // Waiting for the character-selected UI state means the launched mission has loaded
            // and given control to the player before the camera wait starts.
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", $"create_mission {mission}", "launch_mission");
            session.RunUntilTheCameraStands();
        }

        [Fact]
        public void AMadeMedkitHealsAWoundedSoldierWithItsChargeAndIsRefusedWithNoWoundedTarget()
        {
            using var session = new PlayerSession();
            session.Start();
            LaunchWithItems(session, "PX_MedKit", "scavenging");
            // With no soldier wounded yet, choosing Heal must be refused; escape then leaves the
            // ability so the next run starts from the soldier's normal selection.
            string refused = session.Run("click Soldier_1", "wait 10", "click TacUI_UIModuleWeaponSelection_EquipmentScrollerElementPrefab(Clone)#2", "wait 10",
                "click PX_MedKit_HealAbilityDef", "wait 10", "screen", "key escape", "wait 5");
            Assert.Contains("\"Not possible here\" \"Heal\"", refused);
            Assert.Contains("ConfirmationAbilityButton (greyed)", refused);

            // Damage 30 is dealt to Soldier_2 through the pointer, which gives the medkit a valid
            // target; the wait of 60 lets the heal play out fully before health is read.
            string healed = session.Run("point Soldier_2", "damage 30", "click PX_MedKit_HealAbilityDef", "wait 10", "click Soldier_2", "wait 60");
            Assert.Contains("Ability PX_MedKit_HealAbilityDef of type HealAbility activated by Soldier_1", healed);
            // After the heal Soldier_2 must have exactly 110 health.
            Assert.Equal(110f, (float)Actor("Soldier_2").Health);
            TacticalActor healer = Actor("Soldier_1");
            // The medkit has one charge left after a single use.
            Assert.Equal(1, healer.Equipments.Equipments.Single(e => e.TacticalItemDef.name == "PX_MedKit_ItemDef").CommonItemData.CurrentCharges);
            // The current AP divided by the maximum, times 4, equals 2, which means the heal left
            // the healer with exactly half of his maximum points.
            Assert.Equal(2f, (float)healer.CharacterStats.ActionPoints / healer.CharacterStats.ActionPoints.Max * 4f);
        }

        [Fact]
        public void AThrownGrenadesBlastDamagesTheAlienWithinItsRadiusAndNotTheOneBeyondIt()
        {
            using var session = new PlayerSession();
            // The prepared battle already has Crabman_3; the spawn below adds the second alien of
            // the same faction.
            session.StartBattle();
            // A second alien spawned 4 m from the landing point.
            session.Run("point 5.5 0 3.5");
            // The alien is spawned where the pointer was placed by the previous command.
            session.Spawn("crabman al");
            TacticalActor near = Actor("Crabman_3");
            // Single also checks that the alien faction has exactly two actors: Crabman_3 and the
            // spawned one.
            TacticalActor far = Level.Map.GetActors<TacticalActor>(null).Single(a => a != near && a.TacticalFaction == near.TacticalFaction);

            // The grenade (blast radius 1.5; its def gives no spread radius, so it lands where aimed) goes from the backpack
            // to a ready slot and is thrown 1 m in front of Crabman_3, 11 m from the soldiers.
            session.Run("click Soldier_1", "wait 10", "give TutorialGrenade", "key b", "wait 20",
                "click InventoryList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 15", "click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 15",
                "click SoldierEquip/CloseButton", "wait 30", "click TacUI_UIModuleWeaponSelection_EquipmentScrollerElementPrefab(Clone)#2", "wait 10",
                "click Throw_AbilityDef", "wait 15");
            // The click at 5.5 0 -0.5 is the throw target. The spawned alien at 5.5 0 3.5 is 4 m
            // from that point, which is beyond the 1.5 blast radius.
            string thrown = session.RunUntil("Entering UI state UIStateCharacterSelected", "click 5.5 0 -0.5");
            Assert.Contains("Throw_AbilityDef of type ShootAbility activated by Soldier_1", thrown);
            // Crabman_3 starts at 80 health, so anything lower proves the blast reached it; the
            // message gives its position and health when it fails.
            Assert.True((float)near.Health < 80f, $"{near.name} at {near.Pos}: {(float)near.Health}/80");
            // The far alien must still have its full 80 health.
            Assert.Equal(80f, (float)far.Health);
        }

        [Fact]
        public void AResourceCrateBroughtToZeroIsDestroyedFailsItsObjectiveAndBringsNoMaterials()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // Starts without LaunchWithItems because the test needs no items, only the scavenging
            // map and its crate.
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", "create_mission scavenging", "launch_mission");
            session.RunUntilTheCameraStands();
            // Single checks that the scavenging map holds exactly one structural target.
            StructuralTarget crate = Level.Map.GetActors<StructuralTarget>(null).Single();
            // 60 damage is enough to bring the crate to zero and trigger its die ability.
            string destroyed = session.Run($"point {crate.name}", "damage 60", "wait 30");
            Assert.Contains("Ability ResourceCrate_DieAbilityDef of type StructuralTargetDieAbility activated", destroyed);
            Assert.DoesNotContain("Exception", destroyed);
            // A destroyed crate has its game object deactivated rather than left in the scene.
            Assert.False(crate.gameObject.activeSelf);
            TacticalFaction phoenix = Level.Factions.First(f => f.TacticalFactionDef.name == "Phoenix_TacticalFactionDef");
            // Evaluate is called directly so the objective's state is settled before it is read,
            // without waiting for the game's own next evaluation.
            phoenix.Objectives.Evaluate();
            // The objective is found by its shown description text, which reports 0 of 1 crates
            // kept.
            Assert.Equal(FactionObjectiveState.Failed, phoenix.Objectives.Single(o => o.GetDescription() == "Keep the resource crates intact (0/1).").State);

            // The win command ends the battle; the scavenge outcome modal must be reached, and its
            // screen text is appended to the output.
            string outcome = session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "win", "wait 30", "click ContinueButton") + session.Run("screen");
            Assert.Contains("\"No resources\"", outcome);
        }

        [Fact]
        public void ASupplementLeftAtItsDefaultQuantityAddsEachItemThatRolls()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            TacticalActor soldier = Actor("Soldier_1");
            // Single checks that the soldier carries exactly one inventory item, whose def is then
            // used as the supplement item.
            ItemDef clip = soldier.Inventory.Items.Single().ItemDef;
            InventorySupplementComponentDef def = ScriptableObject.CreateInstance<InventorySupplementComponentDef>();
            // Only ItemDef is set on the pair, so every other field keeps its default value, which
            // is the case the test name describes.
            def.ItemDefs = new[] { new InventorySupplementComponentDef.ItemChancePair { ItemDef = clip } };
            // The component is added at run time and given its def by hand, before the call below
            // reads that def.
            InventorySupplementComponent supplement = soldier.gameObject.AddComponent<InventorySupplementComponent>();
            supplement.BaseDef = def;

            // Called directly, as if the soldier had just entered play, so the supplement is
            // applied only once.
            supplement.OnActorEnteredPlay(soldier);
            // Inventory and equipment are counted together: the clip held before plus the one
            // added makes 2.
            Assert.Equal(2, soldier.Inventory.Items.Concat(soldier.Equipments.Items).Count(i => i.ItemDef == clip));
        }

        [Fact]
        public void AHulkDeathSetToDestroyItemsDestroysTheItemTheAlienCarried()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            TacticalActor crabman = Actor("Crabman_3");
            // The give command puts a TutorialGrenade in the inventory of the actor under the
            // pointer, Crabman_3.
            session.Run("point Crabman_3", "give TutorialGrenade", "wait 10");
            // Single checks that the grenade is the only tactical item the alien carries.
            TacticalItem grenade = crabman.Inventory.Items.OfType<TacticalItem>().Single();
            // With DropOnActorDeath true the grenade would normally be dropped, so its
            // disappearance can only come from DestroyItems.
            grenade.TacticalItemDef.DropOnActorDeath = true;
            DieAbility die = crabman.GetAbility<DieAbility>();
            HulkDieAbilityDef hulkDie = ScriptableObject.CreateInstance<HulkDieAbilityDef>();
            hulkDie.name = "Hulk_DieAbilityDef";
            // The targeting data is copied from the existing die ability so the new ability can be
            // activated the same way.
            hulkDie.TargetingDataDef = die.DieAbilityDef.TargetingDataDef;
            hulkDie.DestroyItems = hulkDie.MakeBodyInvisible = true;
            // The plain die ability is removed first, so that death activates the hulk version and
            // not both.
            crabman.RemoveAbility(die);
            crabman.AddAbility(hulkDie, crabman);

            // 200 damage is more than the 80 health of the alien, so it dies.
            string died = session.Run("point Crabman_3", "damage 200", "wait 30");
            Assert.Contains("Ability Hulk_DieAbilityDef of type HulkDieAbility activated by Crabman_3", died);
            Assert.Contains("Item TutorialGrenade_WeaponDef destroyed", died);
            // The destroyed grenade leaves the inventory empty instead of being dropped.
            Assert.Empty(crabman.Inventory.Items);
        }

        [Fact]
        public void AnEnemyHeardButNotSeenShowsItsBeaconAndTheAlienTurnGoesOn()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // Soldiers who perceive nothing hear the alien's shots: it is located, not seen.
            string heard = session.Run("point Soldier_1", "wait 2", "set_stat Perception 0", "key tab", "wait 10", "point Soldier_2", "wait 2", "set_stat Perception 0", "wait 5")
                + session.RunUntil("Ability Shoot_AbilityDef of type ShootAbility activated by Crabman_3", "key backspace");
            TacticalActor crabman = Actor("Crabman_3");
            // Located rather than seen: the soldiers hear the alien's shots but cannot perceive
            // it.
            Assert.True(crabman.TacticalActorView.IsLocated);
            // The located state must be shown by an active child whose name begins with
            // LocatedBeacon.
            Assert.Contains(crabman.GetComponentsInChildren<UnityEngine.Transform>(), t => t.name.StartsWith("LocatedBeacon") && t.gameObject.activeSelf);
            // Output from before and after the alien's shot is joined so the null-instantiate
            // check covers the whole alien turn.
            string turn = heard + session.RunUntil("Changing turn to \"Phoenix\" | Turn 2");
            // This engine message would appear if the beacon prefab failed to load.
            Assert.DoesNotContain("The Object you want to instantiate is null", turn);
            Assert.Contains("Changing turn to \"Phoenix\" | Turn 2", turn);
        }

        [Fact]
        public void TheAmbushShowsItsObjectivesAndIsWonBySoldiersEvacuatingThroughTheExitZoneItUnlocks()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            string start = session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", "create_mission ambush", "launch_mission")
                + session.Run("screen") + session.RunUntilTheCameraStands();
            // The ambush must show its survival objective as soon as the mission starts.
            Assert.Contains("\"Survive 3 more turns.\"", start);
            // The list is copied with ToList before the loop, so the damage commands inside the
            // loop do not run while the map's actor query is still being read.
            foreach (TacticalActor alien in Level.Map.GetActors<TacticalActor>(null).Where(a => a.TacticalFaction.TacticalFactionDef.name == "Alien_TacticalFactionDef").ToList())
            {
                // 500 damage is dealt to each alien, which removes the enemy without ending the
                // mission, since the mission here is won only by evacuation.
                session.Run($"point {alien.name}", "damage 500");
            }
            string evacuation = "";
            // Turns are ended until Phoenix reaches turn 4; evacuation keeps only the output of
            // the last of these runs.
            for (int turn = 2; turn <= 4; turn++)
            {
                evacuation = session.RunUntil($"Changing turn to \"Phoenix\" | Turn {turn}", "key backspace");
            }
            // The wait and screen after turn 4 start capture the unlock message and the new
            // objective text.
            evacuation += session.Run("wait 5", "screen") + session.RunUntilTheCameraStands();
            Assert.Contains("Unlocking objective tags: AmbushEvacuation_TacticalLevelLockTagDef", evacuation);
            Assert.Contains("\"Reach the exit zone and evacuate.\"", evacuation);

            foreach (string soldier in new[] { "Soldier_1", "Soldier_2" })
            {
                // Soldier_1 goes to z -0.5 and Soldier_2 to z 0.5, so the two soldiers stand in
                // different cells at x -9.5.
                float z = soldier == "Soldier_1" ? -0.5f : 0.5f;
                // The first click on the floor shows the move, the second on the same point moves;
                // the wait of 150 lets the walk finish before the exit ability is used.
                session.Run($"click {soldier}", "wait 10", $"click -9.5 0 {z}", "wait 5", $"click -9.5 0 {z}", "wait 150",
                    "click ExitMission_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 30");
                // Each soldier must hold the EvacuatedStatus before the next soldier moves.
                Assert.True(Actor(soldier).Status.HasStatus<PhoenixPoint.Tactical.Entities.Statuses.EvacuatedStatus>());
            }
            // Ending the turn after both soldiers have left leads to the battle summary.
            string summary = session.RunUntil("Entering UI state UIStateBattleSummary", "key backspace") + session.Run("wait 5", "screen");
            Assert.Contains("\"Mission Completed\"", summary);
            Assert.Equal(TacFactionState.Won, Level.Factions.First(f => f.TacticalFactionDef.name == "Phoenix_TacticalFactionDef").State);
        }

        [Fact]
        public void TheBattlesHoversHotkeysAndSummaryShowRealTextInEnglishAndGermanAndThePhoenixpediaOpensTheMedkit()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // Hovering Reload for 60 shows its tooltip; key f opens Shoot so its cost text
            // appears; escape closes it again.
            string english = session.Run("point Reload_AbilityDef", "wait 60", "screen", "key f", "wait 10", "screen", "key escape", "wait 5");
            Assert.Contains("\"The weapon is fully loaded.\" \"Reload\" \"1 AP\" \"0 WP\"", english);
            Assert.Contains("\"Shoot\" \"2 AP\" \"0 WP\"", english);
            // These are the hotkey letters shown on the ability bar.
            Assert.Contains("\"X\" \"F\" \"O\" \"R\" \"B\"", english);

            // After the language switch the soldier and then Reload are hovered again, so the
            // tooltip is built afresh in German; win then brings up the summary's continue button.
            string german = session.Run("set_language German", "point Soldier_1", "wait 5", "point Reload_AbilityDef", "wait 60", "screen", "win", "wait 30", "screen");
            Assert.Contains("\"Die Waffe ist voll geladen.\"", german);
            Assert.Contains("Button ContinueButton \"WEITER\"", german);

            // Start is called again to get back to the menu, and English is restored so the
            // Phoenixpedia text is checked in English.
            session.Start();
            session.Run("set_language English", "wait 5");
            session.NewGame("click GameOptionToggle");
            // Category #6 and entry #1 are where the medkit is listed.
            string pedia = session.Run("click PhoenixpediaButton", "wait 3", "click PhoenixpediaCategory#6", "wait 3", "click PhoenixpediaEntry#1", "wait 3", "screen");
            Assert.DoesNotContain("Exception", pedia);
            Assert.Contains("\"Medkit\" \"Heals a soldier in battle.\" \"Ammo capacity\" \"2\"", pedia);
            Assert.Contains("\"Heal\" \"Heals a wounded soldier nearby with the medkit.\"", pedia);
        }

        [Fact]
        public void AnAlienParalysedInAWonBattleIsInTheBasesContainment()
        {
            using var session = new PlayerSession();
            session.Start();
            // The paralyser is given and equipped in place of an item such as the medkit.
            LaunchWithItems(session, "PX_Paralyser", "scavenging");
            // The paralyse ability is clicked straight away, with the soldier selected at mission
            // start.
            string paralysed = session.Run("click PX_Paralyse_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 60");
            Assert.Contains("Paralysed_StatusDef applied to Crabman_3", paralysed);

            // Ending turns until the battle summary shows the battle was won with the alien
            // paralysed.
            session.RunUntil("Entering UI state UIStateBattleSummary", "key backspace");
            // The continue buttons lead through the scavenge outcome to the geoscape, where the
            // base screen is opened and read.
            session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "click ContinueButton");
            string containment = session.Run("click ContinueButton", "wait 30", "click Button", "wait 10", "screen");
            // One alien is held out of four containment places.
            Assert.Contains("\"Alien containment (1/4)\"", containment);
            GeoLevelController geo = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // Single checks that exactly one unit was captured, and that its class is the crabman.
            Assert.Equal("Crabman_AlienMonsterClassDef", geo.PhoenixFaction.CapturedUnits.Single().ClassDef.name);
        }
    }
}
