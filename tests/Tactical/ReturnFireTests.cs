using System.Linq;
using Base.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Tactical
{
    [Collection("EngineLoop")]
    public class ReturnFireTests
    {
        [Fact]
        public void ASoldierWhoLearnedReturnFireAnswersTheAliensShotWithABurstThatHitsIt()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // Both learn it: the alien's shot is answered by the soldier it shot at, whichever that is.
            session.Run("point Soldier_1", "teach ReturnFire_AbilityDef", "point Soldier_2", "teach ReturnFire_AbilityDef");
            // The answers' bursts can kill the alien in its own turn, so the test waits for the first hit and the burst's end.
            string output = session.RunUntil("Applying damage 25 HP + 0 ARM to actor \"Crabman_3\"", "key backspace") + session.Run("wait 30");
            string alienTurn = output.Substring(output.IndexOf("Changing turn to \"Alien\" | Turn 1"));
            int alienShot = alienTurn.IndexOf("Ability Shoot_AbilityDef of type ShootAbility activated by Crabman_3");
            const string answer = "Ability Shoot_AbilityDef of type ShootAbility activated by ";
            int returnFire = alienTurn.IndexOf(answer + "Soldier_", System.Math.Max(alienShot, 0));

            Assert.True(alienShot >= 0 && returnFire > alienShot);
            string shooter = alienTurn.Substring(returnFire + answer.Length, "Soldier_1".Length);
            // The weapon's ReturnFirePerc gives the whole burst: three rounds spent, and they hit the alien.
            Assert.Contains("Applying damage 25 HP + 0 ARM to actor \"Crabman_3\"", alienTurn.Substring(returnFire));
            TacticalActor soldier = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<TacticalActor>(null).Single(a => a.name == shooter);
            Assert.Equal(27, soldier.Equipments.SelectedEquipment.CommonItemData.CurrentCharges);
        }
    }
}
