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
        public void ABrawlersShieldRaisesOnTheShieldsOwnClipAndTheAbilityEndsWithIt()
        {
            using var session = new PlayerSession();
            session.StartBattle("SecondTacticalTutorial");
            TacticalActor brawler = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<TacticalActor>(null).Single(a => a.name == "Crabman_6");
            DeployShieldAbility shield = brawler.GetAbility<DeployShieldAbility>();

            // The status overrides the animator's default item clips with the shield's, and its Start clip raises ActionEnd
            // (0.45 s): the ability ends then, not at its 10 s wait's end.
            shield.Activate(new TacticalAbilityTarget(brawler, AttackType.Regular) { Direction = Vector3.left });
            string printed = session.Run("wait 45");
            Assert.NotNull(brawler.Status.GetStatus<ShieldDeployedStatus>());
            Assert.Equal("Crabman_ShieldDeploy", brawler.Animator.GetCurrentAnimatorClipInfo(0).Single().clip.name);
            Assert.False(shield.IsExecuting);
            Assert.DoesNotContain("ERROR", printed);
        }
    }
}
