/*
 * Checks achievement progress in the running game through a PlayerSession. The first test feeds
 * trade progress to a geoscape tracker, saves, relaunches and expects the total back, on the Epic
 * platform with no add-on entitlement held. The second test gives two soldiers the same class pair
 * and expects the dual-class achievement to store that pair only once.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Platforms.Epic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.Achievements;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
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
            // Accepts the licence and the usage-data choice so that the main menu is reached
            // before the tracker is added.
            session.Run("click AcceptButton", "click OKButton");
            var geoscapeTracker = new GameObject("GeoAchievementTracker").AddComponent<GeoAchievementTracker>();
            // Runs one frame after adding the component and before feeding it.
            session.Run("wait 1");
            // Of these amounts, only 30 and 5 count toward the total asserted after the relaunch.
            // The -40 materials adds nothing.
            geoscapeTracker.TradeResourcesProgress(new[] { new ResourceUnit(ResourceType.Supplies, 30), new ResourceUnit(ResourceType.Materials, -40) });
            geoscapeTracker.TradeResourcesProgress(new[] { new ResourceUnit(ResourceType.Tech, 5) });
            // The save runs over frames, so it must finish here. The following Start is the next
            // launch and reads back what was stored.
            session.RunWhileSaving();

            session.Start();

            // 35 = 30 supplies + 5 tech.
            Assert.Equal(35, GameUtl.GameComponent<AchievementTracker>().GetAchievement<NumberAchievement>("TradeResources").Progress);
            var game = GameUtl.GameComponent<PhoenixGame>();
            Assert.IsType<PlatformEpic>(game.Platform);
            var store = game.Platform.GetPlatformEntitlement();
            // No entitlement that the store offers may be held by the user.
            Assert.DoesNotContain(store.GetAvailableEntitlements(), store.IsUserEntitledFor);
        }

        [Fact]
        public void ASecondSoldierGivenAClassPairAlreadyMetAddsNoComboToTheDualClassAchievement()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            // The classes' ids on the platform, which the data leaves blank.
            foreach (SpecializationDef spec in GameUtl.GameComponent<DefRepository>().GetAllDefs<SpecializationDef>())
            {
                // Strips the suffix, so that Sniper_SpecializationDef gets the id Sniper, which is
                // the name used in the stored combo.
                spec.AchievementID = spec.name.Replace("_SpecializationDef", "");
            }
            SpecializationDef sniper = GameUtl.GameComponent<DefRepository>().GetAllDefs<SpecializationDef>().Single(d => d.name == "Sniper_SpecializationDef");
            // Two Assault soldiers take Sniper as their second class, one after the other.
            foreach (GeoCharacter soldier in GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction.Soldiers.Take(2))
            {
                // The second call meets a pair already recorded by the first.
                soldier.Progression.AddSecondaryClass(sniper);
            }

            var combos = (List<string>)GameUtl.GameComponent<AchievementTracker>().GetAchievement<StringListAchievement>("AllClassCombo").GetProgressToStore();
            // Two soldiers took the same pair, yet exactly one entry is expected, written primary
            // class first and joined by a comma.
            Assert.Equal(new[] { "Assault,Sniper" }, combos);
        }
    }
}
