using Tests.Common;
using Xunit;

namespace Tests.Tactical
{
    [Collection("EngineLoop")]
    public class TacSquadTests
    {
        [Fact]
        public void TheSecondSoldierClickedOnHisBodyShootsAndTheSummarySaysTheMissionIsCompleted()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // Soldier_2's burst leaves the 80 HP alien at 5; Soldier_1's next burst kills it.
            string output = session.Run("click Soldier_2", "wait 10", "click Shoot_AbilityDef", "wait 10",
                "click ConfirmationAbilityButton", "wait 200", "click NextSoldierButton", "wait 10", "key f", "wait 10",
                "click ConfirmationAbilityButton", "wait 300", "screen");

            Assert.Contains("Ability Shoot_AbilityDef of type ShootAbility activated by Soldier_2", output);
            Assert.Contains("Ability Shoot_AbilityDef of type ShootAbility activated by Soldier_1", output);
            Assert.Contains("\"Mission Completed\"", output);
            Assert.DoesNotContain("[ERROR]", output);
        }

        [Fact]
        public void ASoldierOnOverwatchFiresAtTheAlienMovingInItsTurnAndTheTurnsGoOn()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // The alien's gun reaches 10 m, and it stands 12 m from the soldiers, inside the cone: its AI
            // can only attack after a move, whose first step the overwatch answers.
            session.Run("key o", "wait 10", "point 11 0 -0.5", "wait 5", "click ConfirmationAbilityButton",
                "wait 60");
            string output = session.RunUntil("Changing turn to \"Phoenix\" | Turn 2", "key backspace");
            string alienTurn = output.Substring(output.IndexOf("Changing turn to \"Alien\" | Turn 1"));

            Assert.Contains("Ability Move_AbilityDef of type MoveAbility activated by Crabman_3", alienTurn);
            Assert.Contains("Ability Shoot_AbilityDef of type ShootAbility activated by Soldier_1", alienTurn);
            Assert.Contains("Changing turn to \"Phoenix\" | Turn 2", alienTurn);
        }

        [Fact]
        public void ALoadedBattleHasTheStatsItWasSavedWith()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // The burst destroys the alien's head (its endurance bonus goes) and leaves it at 5 of 80.
            session.Run("key f", "wait 10", "click ConfirmationAbilityButton", "wait 200");
            string saved = session.RunUntil("Accessing quicksave.zsav in mode Write: completed successfully!", "point Crabman_3", "wait 2", "list_stats", "quick_save");
            string loaded = session.RunUntil("Changing turn to \"Phoenix\" | Turn 1", "quick_load") + session.Run("point Crabman_3", "wait 2", "list_stats");

            foreach (string stat in new[] { "Health: 5/80", "Endurance: 6 (0 + 6)", "RightHand_Health: 50/50", "RightHand_Armor: 10/10" })
            {
                Assert.Contains(stat, saved);
                Assert.Contains(stat, loaded);
            }
        }
    }
}
