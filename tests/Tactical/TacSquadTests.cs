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
            session.Start("TacticalFlat");
            // Soldier_2's burst leaves the 80 HP alien at 5; Soldier_1's next burst kills it.
            string output = session.Run("wait 60", "click Soldier_2", "wait 10", "click Shoot_AbilityDef", "wait 10",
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
            session.Start("TacticalFlat");
            session.Run("wait 60");
            // The alien's AI may also shoot from where it stands, which no overwatch answers: a few
            // turns give it the chance to move into the cone.
            bool fired = false;
            for (int turn = 1; turn <= 4 && !fired; turn++)
            {
                string output = session.Run("key o", "wait 10", "point 11 0 -0.5", "wait 5", "click ConfirmationAbilityButton",
                    "wait 60", "key backspace", "wait 600");
                string alienTurn = output.Substring(output.IndexOf("Changing turn to \"Alien\""));
                fired = alienTurn.Contains("Ability Shoot_AbilityDef of type ShootAbility activated by Soldier_");
                Assert.Contains($"Changing turn to \"Phoenix\" | Turn {turn + 1}", alienTurn);
            }
            Assert.True(fired);
        }

        [Fact]
        public void ALoadedBattleHasTheStatsItWasSavedWith()
        {
            using var session = new PlayerSession();
            session.Start("TacticalFlat");
            // The burst destroys the alien's head (its endurance bonus goes) and leaves it at 5 of 80.
            session.Run("wait 60", "key f", "wait 10", "click ConfirmationAbilityButton", "wait 200");
            string saved = session.Run("point Crabman_3", "wait 2", "list_stats", "quick_save", "wait 60");
            string loaded = session.Run("quick_load", "wait 120", "point Crabman_3", "wait 2", "list_stats");

            foreach (string stat in new[] { "Health: 5/80", "Endurance: 6 (0 + 6)", "RightHand_Health: 50/50", "RightHand_Armor: 10/10" })
            {
                Assert.Contains(stat, saved);
                Assert.Contains(stat, loaded);
            }
        }
    }
}
