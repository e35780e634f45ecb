using System.Linq;
using Base.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    /// <summary>The second tutorial's brawlers raise their shields, as its aliens' turn has them do after the heavy's jet jump.</summary>
    [Collection("EngineLoop")]
    public class ShieldTests
    {
        [Fact]
        public void ABrawlerRaisesItsShieldOnTheShieldsOwnClipAndStillShootsWithItRaised()
        {
            using var session = new PlayerSession();
            session.StartBattle("SecondTacticalTutorial");
            TacticalLevelController battle = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            TacticalActor brawler = battle.Map.GetActors<TacticalActor>(null).Single(a => a.name == "Crabman_6");
            DeployShieldAbility shield = brawler.GetAbility<DeployShieldAbility>();

            // The status overrides the animator's default item clips with the shield's, and its Start clip raises ActionEnd
            // (0.45 s): the ability ends then, not at its 10 s wait's end.
            shield.Activate(new TacticalAbilityTarget(brawler, AttackType.Regular) { Direction = Vector3.left });
            string printed = session.Run("wait 45");
            Assert.NotNull(brawler.Status.GetStatus<ShieldDeployedStatus>());
            Assert.Equal("Crabman_ShieldDeploy", brawler.Animator.GetCurrentAnimatorClipInfo(0).Single().clip.name);
            Assert.False(shield.IsExecuting);

            // With the shield still raised, its shot plays the shoot pose through to the shot (the raised shield's state
            // does not take the animator back each frame), and the shield's clip follows.
            ShootAbility shoot = brawler.GetAbility<ShootAbility>();
            TacticalActor soldier = battle.Map.GetActors<TacticalActor>(null).Single(a => a.name == "Soldier_1");
            shoot.Activate(new TacticalAbilityTarget(soldier, soldier.Pos + Vector3.up) { ShootFromPos = brawler.Pos });
            printed += session.Run("wait 200");
            Assert.False(shoot.IsExecuting);
            Assert.Contains("Crabman_6: FireWeaponAtTargetCrt() finished [SHOOTING]", printed);
            Assert.DoesNotContain("ERROR", printed);
        }
    }
}
