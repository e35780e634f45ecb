/*
 * Drives a PlayerSession past the opening dialogs and feeds two trades into a
 * GeoAchievementTracker. After a second Start, it checks that the TradeResources progress was
 * kept, that the platform is PlatformEpic, and that none of the available entitlements is granted.
 */
using Base.Core;
using Base.Platforms.Epic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.Achievements;
using UnityEngine;
using Xunit;

namespace Tests.Common
{
    [Collection("EngineLoop")]
    public class AchievementTests
    {
        [Fact]
        public void ProgressThatTheGeoscapeTrackerFeedsIsKeptInTheOptionsOnTheGamesOwnPlatformWithTheAddOnsLocked()
        {
            using var session = new PlayerSession();
            session.Start();
            session.Run("click AcceptButton", "click OKButton");
            var geoscapeTracker = new GameObject("GeoAchievementTracker").AddComponent<GeoAchievementTracker>();
            session.Run("wait 1");
            // A negative amount adds nothing: 30 + 5 = 35, whereas counting -40 or its size would
            // give -5 or 75.
            geoscapeTracker.TradeResourcesProgress(new[] { new ResourceUnit(ResourceType.Supplies, 30), new ResourceUnit(ResourceType.Materials, -40) });
            geoscapeTracker.TradeResourcesProgress(new[] { new ResourceUnit(ResourceType.Tech, 5) });
            session.Run("wait 2");

            // The second Start relaunches, so the progress checked below must have been stored and
            // read back.
            session.Start();

            Assert.Equal(35, GameUtl.GameComponent<AchievementTracker>().GetAchievement<NumberAchievement>("TradeResources").Progress);
            var game = GameUtl.GameComponent<PhoenixGame>();
            Assert.IsType<PlatformEpic>(game.Platform);
            var store = game.Platform.GetPlatformEntitlement();
            // Every available entitlement must be reported as not owned by the user.
            Assert.DoesNotContain(store.GetAvailableEntitlements(), store.IsUserEntitledFor);
        }
    }
}
