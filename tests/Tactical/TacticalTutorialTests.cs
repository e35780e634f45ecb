using System.Linq;
using Base.Cameras;
using Base.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    [Collection("EngineLoop")]
    public class TacticalTutorialTests
    {
        private const string Selected = "Entering UI state UIStateCharacterSelected";

        /// <summary>A first launch's new game with the tutorial on, up to its first battle's cutscene.</summary>
        private static string NewGameToTheFirstBattle(PlayerSession session)
        {
            session.Start();
            session.Run("click AcceptButton", "wait 10", "click OKButton", "wait 10", "click GameModeButton(Clone)", "wait 5");
            return session.RunUntil("Tactical UI Enter State: TacticalCutscene", "click StartButton");
        }

        /// <summary>Moves the selected soldier to the floor position and waits for the move to end; returns the screen.</summary>
        private static string MoveTo(PlayerSession session, string position)
        {
            return session.RunUntil(Selected, $"click {position}", "wait 5", $"click {position}") + session.Run("wait 20", "screen");
        }

        [Fact]
        public void TheFirstBattleLeadsFromPopUpToPopUpUntilBothSoldiersBoardTheScarab()
        {
            using var session = new PlayerSession();
            Assert.Contains("Loading scene FirstTacticalTutorial", NewGameToTheFirstBattle(session));
            // The tutorial looks once a frame for the cutscene, then for its end: the cutscene shows a frame before Escape
            // skips it. The modules wake 2 s of game time (60 frames) after the first selection, with the first pop-up.
            string movement = session.RunUntil(Selected, "wait 1", "key escape") + session.Run("wait 65", "screen");
            Assert.Contains("\"MOVEMENT\" \"Click the marked position", movement);

            Assert.Contains("\"ENEMY SPOTTED\"", MoveTo(session, "-5.5 0 1.5"));
            Assert.Contains("\"SELECTION\"", session.Run("click CloseButton", "wait 20", "screen"));
            Assert.Contains("\"ACTION POINTS\"", session.Run("click Soldier_1", "wait 10", "screen"));
            Assert.Contains("\"SHOOTING\"", MoveTo(session, "-5.5 0 -2.5"));
            // The shot kills the marked gunner, hit or miss.
            string shot = session.Run("click Shoot_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 150", "screen");
            Assert.Contains("Die_AbilityDef of type DieAbility activated by Crabman_4", shot);
            Assert.Contains("\"STAND-BY\"", shot);
            string endTurn = session.Run("click StandBy_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 60", "click Soldier_2", "wait 10", "screen");
            Assert.Contains("\"END TURN\"", endTurn);

            // The other gunner's forced shot hits the immortal soldier in the aliens' turn.
            string health = session.RunUntil("Changing turn to \"Phoenix\"", "key backspace") + session.RunUntil(Selected) + session.Run("wait 20", "screen");
            Assert.Contains("Shoot_AbilityDef of type ShootAbility activated by Crabman_3", health);
            Assert.Contains("\"HEALTH\"", health);
            Assert.Contains("\"COVER\"", session.Run("click CloseButton", "wait 20", "screen"));
            Assert.Contains("\"FREE AIM\"", MoveTo(session, "-4.5 0 3.5"));
            // Free aim turns at most 30 degrees either way from the line that runs from where the soldier now stands to the gunner.
            TacticalLevelController battle = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            TacticalActor gunner = battle.Map.GetActors<TacticalActor>(null).Single(a => a.name == "Crabman_3");
            FirstPersonCamera fpsCam = battle.View.CameraManager.CameraBehaviors.OfType<FirstPersonCamera>().First();
            Assert.Equal(0f, Vector3.Angle(gunner.Pos - battle.View.SelectedActor.Pos, fpsCam.YawForwardReference), 1);
            string freeAim = session.Run("click Shoot_AbilityDef", "wait 10", "click AlternateAbilityButton", "wait 30", "key return", "wait 150");
            Assert.Contains("Die_AbilityDef of type DieAbility activated by Crabman_3", freeAim);

            // Both soldiers step forward; the brawlers' three forced moves fill the aliens' turn.
            MoveTo(session, "-2.5 0 2.5");
            session.Run("click Soldier_1", "wait 10");
            MoveTo(session, "-2.5 0 -2.5");
            string brawlers = session.RunUntil("Changing turn to \"Phoenix\"", "key backspace");
            Assert.Contains("Ability Move_AbilityDef of type MoveAbility activated by Crabman_7", brawlers);
            Assert.DoesNotContain("TiledNav.ClearUnusedNodePaths", brawlers);

            // The free fight ends with the last alien; the Scarab comes, and both soldiers board it.
            string evacuation = session.Run("point Crabman_5", "damage 1000", "point Crabman_6", "damage 1000", "point Crabman_7", "damage 1000", "wait 200", "screen");
            Assert.Contains("\"EVACUATION\" \"Bring both soldiers to the Scarab", evacuation);
            session.Run("click Soldier_2", "wait 10");
            MoveTo(session, "-8.5 0 5.5");
            session.Run("click EnterVehicle_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 60", "click Soldier_1", "wait 10");
            MoveTo(session, "-8.5 0 5.5");
            string won = session.RunUntil("Entering UI state UIStateBattleSummary", "click EnterVehicle_AbilityDef", "wait 10", "click ConfirmationAbilityButton")
                + session.Run("wait 5", "screen");
            Assert.Contains("\"Mission Completed\"", won);
            Assert.Contains("Button ContinueButton \"OK\"", won);
            Assert.Contains("Loading scene SecondTacticalTutorial", session.Run("click ContinueButton", "wait 60"));
            Assert.DoesNotContain("Exception", movement + shot + endTurn + health + freeAim + brawlers + evacuation + won);
        }
        [Fact]
        public void TheSecondBattleOpensTheCrateThrowsTheGrenadeHealsTheWoundedTheHeavyJoinsAndJetJumpsThenOverwatchAndTheStatusLeadToTheWonBattle()
        {
            using var session = new PlayerSession();
            session.StartBattle("SecondTacticalTutorial");
            Assert.Contains("\"INVENTORY\" \"Open the soldier's inventory.\"", session.Run("wait 65", "screen"));
            Assert.Contains("\"EQUIPMENT\" \"The inventory shows", session.Run("click Inventory_AbilityDef", "wait 30", "screen"));
            Assert.Contains("\"SUPPLY CRATE\"", session.Run("click SoldierEquip/CloseButton", "wait 30", "screen"));

            // Arrived beside the crate, the soldier opens it: its medkit and grenade go into his free ready slots.
            string crate = session.RunUntil("Entering UI state UIStateInventory", "click -6.5 0 -2.5", "wait 5", "click ContextualMenuItem1")
                + session.Run("wait 20", "screen");
            Assert.Contains("OpenCrate_AbilityDef of type OpenCrateAbility activated by Soldier_1", crate);
            Assert.Contains("\"MEDKIT\"", crate);
            Assert.Contains("\"GRENADE\"", session.Run("click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 2", "wait 15",
                "click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 15", "screen"));
            session.Run("click StorageList/TacUI_UIInventoryList_ItemSlotPrefab 3", "wait 15", "click ReadyList/TacUI_UIInventoryList_ItemSlotPrefab 4", "wait 15");
            session.RunUntil(Selected, "click SoldierEquip/CloseButton");
            TacticalLevelController battle = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            TacticalActor first = battle.Map.GetActors<TacticalActor>(null).Single(a => a.name == "Soldier_1");
            Assert.Equal(new[] { "AssaultRifle_WeaponDef", "TutorialGrenade_WeaponDef", "TutorialMedKit_ItemDef" }, first.Equipments.Items.Select(i => i.ItemDef.name).OrderBy(n => n));

            // The other soldier moves up; in the aliens' turn both gunners fire at him, and his first body part is disabled.
            session.Run("click Soldier_2", "wait 10");
            Assert.Contains("\"ALLIES\"", session.RunUntil(Selected, "click -6.5 0 2.5", "wait 5", "click ContextualMenuItem1") + session.Run("wait 20", "screen"));
            string status = session.RunUntil("Changing turn to \"Phoenix\"", "key backspace") + session.RunUntil(Selected) + session.Run("wait 20", "screen");
            Assert.Contains("Shoot_AbilityDef of type ShootAbility activated by Crabman_3", status);
            Assert.Contains("Shoot_AbilityDef of type ShootAbility activated by Crabman_4", status);
            Assert.Contains("\"STATUS EFFECTS\"", status);
            TacticalActor second = battle.Map.GetActors<TacticalActor>(null).Single(a => a.name == "Soldier_2");
            Assert.Equal(0f, (float)second.BodyState.GetHealthSlots().First().GetHealth());
            Assert.Contains("\"Select the grenade.\"", session.Run("click CloseButton", "wait 20", "screen"));
            Assert.Contains("\"Move to the marked position.\"", session.Run("click TacUI_UIModuleWeaponSelection_EquipmentScrollerElementPrefab(Clone)#3", "wait 10", "screen"));

            // The grenade is thrown at the marked floor; after the aliens' empty turn the medkit heals the wounded soldier.
            Assert.Contains("\"GRENADES\"", session.RunUntil(Selected, "click -6.5 0 0.5", "wait 5", "click ContextualMenuItem1") + session.Run("wait 20", "screen"));
            string thrown = session.Run("click Throw_AbilityDef", "wait 15", "click 1.5 0 0.5", "wait 150");
            Assert.Contains("Throw_AbilityDef of type ShootAbility activated by Soldier_1", thrown);
            Assert.Contains("\"HEALING\"", session.RunUntil("Changing turn to \"Phoenix\"", "key backspace") + session.RunUntil(Selected) + session.Run("wait 20", "screen"));
            string healed = session.Run("click TacUI_UIModuleWeaponSelection_EquipmentScrollerElementPrefab(Clone)#2", "wait 20",
                "click PX_MedKit_HealAbilityDef", "wait 20", "click Soldier_2", "wait 100", "screen");
            Assert.Contains("PX_MedKit_HealAbilityDef of type HealAbility activated by Soldier_1", healed);
            Assert.Contains("\"RESCUE\"", healed);

            // The healed soldier reaches the New Jericho heavy, who joins the squad and jet-jumps onto the clicked (marked) tile.
            session.Run("click Soldier_2", "wait 10");
            string joined = session.RunUntil(Selected, "click -4.5 0 4.5", "wait 5", "click ContextualMenuItem1") + session.Run("wait 20", "click Soldier_8", "wait 20", "screen");
            Assert.Contains("SelectedSoldierSlot \"Jonah Kell\"", joined);
            Assert.Contains("\"WILL POINTS\"", joined);
            string jump = session.Run("click JetJump_AbilityDef", "wait 20", "click 1.5 0 6.5", "wait 5", "click 1.5 0 6.5", "wait 100", "screen");
            Assert.Contains("JetJump_AbilityDef of type JetJumpAbility activated by Soldier_8", jump);
            TacticalActor heavy = battle.Map.GetActors<TacticalActor>(null).Single(a => a.name == "Soldier_8");
            Assert.Equal("(1.5, 6.5)", new Vector2(heavy.Pos.x, heavy.Pos.z).ToString());
            Assert.Contains("\"End your turn.\"", jump);

            // The heal used up the tutorial's one-charge medkit, so the rifle is selected again; after the brawlers raise
            // their shields and the last gunner fires, the soldier moves up and takes aim for the return-fire lesson.
            Assert.Equal("AssaultRifle_WeaponDef", first.Equipments.SelectedWeapon.ItemDef.name);
            string reaction = session.RunUntil("Changing turn to \"Phoenix\"", "key backspace") + session.RunUntil(Selected) + session.Run("wait 20", "screen");
            Assert.Contains("DeployShield_AbilityDef of type DeployShieldAbility activated by Crabman_7", reaction);
            Assert.Contains("\"RETURN FIRE\"", reaction);
            Assert.DoesNotContain("WaitForEvent timeout", reaction);
            string aim = session.RunUntil(Selected, "click -3.5 0 0.5", "wait 5", "click -3.5 0 0.5") + session.Run("wait 20", "click Shoot_AbilityDef", "wait 10", "screen");
            Assert.Contains("Entering UI state UIStateShoot", aim);

            // The marked gunner (the fifth spotted enemy) takes the shot, hit or miss, and the gunners who see the soldier
            // fire back; the other soldier moves up and sets his overwatch cone on the marked floor.
            string overwatch = session.RunUntil(Selected, "click UiSpottedEnemyFlankedButton#5", "wait 10", "click ConfirmationAbilityButton")
                + session.Run("wait 20", "screen");
            Assert.Contains("Shoot_AbilityDef of type ShootAbility activated by Soldier_1", overwatch);
            Assert.Contains("Shoot_AbilityDef of type ShootAbility activated by Crabman_", overwatch);
            Assert.Contains("Applying damage 10 HP + 0 ARM to actor \"Soldier_1\"", overwatch);
            Assert.Contains("\"OVERWATCH\"", overwatch);
            session.Run("click Soldier_2", "wait 10");
            overwatch += session.RunUntil(Selected, "click -4.5 0 2.5", "wait 5", "click -4.5 0 2.5")
                + session.Run("wait 20", "click Overwatch_AbilityDef", "wait 30", "click 2.5 0 1.5", "wait 40", "screen");
            Assert.Contains("Overwatch_AbilityDef of type OverwatchAbility activated by Soldier_2", overwatch);
            Assert.Contains("\"SOLDIER STATUS\"", overwatch);

            // His status opens from his Info; after the turn ends the tutorial gives the mission's objectives back, the
            // aliens play their own turn, and the battle is won when the last of them dies.
            string info = session.Run("click Soldier_2", "wait 10", "click ContextualMenuItem1", "wait 20", "screen");
            Assert.Contains("Entering UI state UIStateCharacterStatus", info);
            Assert.Contains("\"Bo Lindqvist\"", info);
            session.Run("click CloseButton", "wait 20");
            // The aliens' AI thinks in slices of real time (AIFaction.TimeBudget), so a loaded machine takes more frames for
            // their own turn: 650 to 850 here, and about 2000 with no time to think at all, as on the slowest machine (each frame
            // still takes one step of the thinking). The test waits for the line that ends the turn, at most 15000 frames.
            string aliens = session.RunUntil(15000, "Changing turn to \"Phoenix\"", "key backspace") + session.RunUntil(Selected) + session.Run("wait 20", "screen");
            Assert.DoesNotContain("Broken coroutine call chain", aliens);
            Assert.Contains("\"Eliminate all enemy units.\"", aliens);
            foreach (TacticalActor alien in battle.Map.GetActors<TacticalActor>(null).Where(a => a.name.StartsWith("Crabman_") && a.IsAlive).ToList())
            {
                session.Run($"point {alien.name}", "damage 1000");
            }
            string won = session.RunUntil("Entering UI state UIStateBattleSummary") + session.Run("wait 5", "screen");
            Assert.Contains("\"Mission Completed\"", won);
            Assert.Contains("Button ContinueButton \"OK\"", won);
            Assert.DoesNotContain("Exception", crate + status + thrown + healed + joined + jump + reaction + aim + overwatch + info + aliens + won);
        }
    }
}
