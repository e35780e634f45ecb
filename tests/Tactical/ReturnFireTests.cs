using Tests.Common;
using Xunit;

namespace Tests.Tactical
{
    [Collection("EngineLoop")]
    public class ReturnFireTests
    {
        [Fact]
        public void SoldiersWhoLearnedReturnFireAnswerTheAliensShot()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // Both learn it: the alien's shot is answered by whichever has a clear line, wherever it stands.
            session.Run("point Soldier_1", "teach ReturnFire_AbilityDef", "point Soldier_2", "teach ReturnFire_AbilityDef");
            string output = session.RunUntil("Changing turn to \"Phoenix\" | Turn 2", "key backspace");
            string alienTurn = output.Substring(output.IndexOf("Changing turn to \"Alien\" | Turn 1"));
            int alienShot = alienTurn.IndexOf("Ability Shoot_AbilityDef of type ShootAbility activated by Crabman_3");

            Assert.True(alienShot >= 0);
            Assert.Contains("Ability Shoot_AbilityDef of type ShootAbility activated by Soldier_", alienTurn.Substring(alienShot));
        }
    }
}
