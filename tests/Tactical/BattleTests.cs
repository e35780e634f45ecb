/*
 * Checks battle rules in two ways: by playing a prepared battle through PlayerSession commands,
 * and by building defs with ScriptableObject.CreateInstance, setting their fields and applying
 * them directly to an actor of the started battle. The Soldier helper takes the first actor with
 * the name given; that is enough here because the prepared battle names its soldiers uniquely. The
 * last test needs no session and only exercises the AI score combiner.
 */
using System.Linq;
using Base.Core;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.AI.ConsiderationCombiners;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Eventus.Filters;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    [Collection("EngineLoop")]
    public class BattleTests
    {
        /// <summary>
        /// First is used rather than Single, so a duplicate name picks the first actor listed
        /// instead of failing.
        /// </summary>
        private static TacticalActor Soldier(string name) => GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<TacticalActor>(null).First(a => a.name == name);

        [Fact]
        public void ABattleStartedFromItsSceneIsWonWhenTheSoldiersKillTheAlien()
        {
            using var session = new PlayerSession();
            // The prepared battle starts with Soldier_1 selected and one alien of 80 HP.
            session.StartBattle();
            // Two bursts of the selected soldier's rifle (3 x 25 through the head's armour of 5) kill the 80 HP alien.
            string output = session.Run("key f", "wait 10", "click ConfirmationAbilityButton", "wait 200",
                "key f", "wait 10", "click ConfirmationAbilityButton", "wait 300");

            // The controller is read after the runs, from the level that is current at that point.
            TacticalLevelController level = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            TacticalFaction phoenix = level.Factions.First(f => f.TacticalFactionDef.name == "Phoenix_TacticalFactionDef");
            TacticalFaction aliens = level.Factions.First(f => f.TacticalFactionDef.name == "Alien_TacticalFactionDef");
            // Winning needs both states to be right: Phoenix Won and the aliens Defeated.
            Assert.Equal(TacFactionState.Won, phoenix.State);
            Assert.Equal(TacFactionState.Defeated, aliens.State);
            Assert.Contains("Entering UI state UIStateBattleSummary", output);
        }

        [Fact]
        public void CopyTakesTheIndexGivenBeforeAnotherOption()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            // The Phoenix faction's soldiers are Soldier_1 and Soldier_2; -ind 1 picks the second.
            Assert.Contains("Actor Soldier_2 set to slot 0.", session.Run("copy -ind 1 -fac Phoenix"));
        }

        [Fact]
        public void ASecondDamageOverTimeOnASoldierHitsAtOnceAndRaisesTheFirstOnesLevel()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            TacticalActor soldier = Soldier("Soldier_1");
            // As the data loads them, the defs have empty condition lists.
            var noConditions = new global::Base.Entities.Effects.ApplicationConditions.EffectConditionDef[0];
            // Minimum and maximum are both 5, so every hit deals exactly 5 damage.
            DamageEffectDef damage = ScriptableObject.CreateInstance<DamageEffectDef>();
            damage.MinimumDamage = damage.MaximumDamage = 5f;
            damage.ApplicationConditions = noConditions;
            // The status wraps the damage effect; giving both of them empty condition arrays stops
            // a null list from blocking the apply.
            DamageOverTimeStatusDef bleeding = ScriptableObject.CreateInstance<DamageOverTimeStatusDef>();
            bleeding.EffectDef = damage;
            bleeding.ApplicationConditions = noConditions;
            float health = soldier.Health;

            // Each application hits for its level of 5 at once; the second stacks into the first, at level 2.
            DamageOverTimeStatus first = (DamageOverTimeStatus)soldier.Status.ApplyStatus(bleeding);
            soldier.Status.ApplyStatus(bleeding);
            // GetStatus finds the same instance, so the second apply did not add a second status.
            Assert.Same(first, soldier.Status.GetStatus<DamageOverTimeStatus>(bleeding));
            Assert.Equal(2f, first.Value);
            // The first hit takes 5 and the second takes 5, so health drops by 10 in total.
            Assert.Equal(health - 10f, (float)soldier.Health);
        }

        [Fact]
        public void AnInstantStatsStatusWhoseConditionFailsLeavesTheSoldiersStatsAsTheyWere()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            TacticalActor soldier = Soldier("Soldier_1");
            // A roll between 0 and 0 never reaches 0.5, so the status is refused on its first apply.
            RandomValueEffectConditionDef never = ScriptableObject.CreateInstance<RandomValueEffectConditionDef>();
            // Only Max is set; the roll's range then runs from 0 to 0.
            never.Max = 0f;
            TacStatsModifyStatusDef focus = ScriptableObject.CreateInstance<TacStatsModifyStatusDef>();
            // Duration 0 makes the status instant, the case named in the test.
            focus.Duration = 0f;
            focus.ApplicationConditions = new EffectConditionDef[] { never };
            // The modifier would add 10 to Perception if the status were applied.
            focus.StatsModifiers = new[] { new StatsModifierPopup { StatModification = new StatModification(StatModificationType.Add, "Perception", 10f, null, 0f) } };
            float perception = soldier.CharacterStats.Perception;

            soldier.Status.ApplyStatus(focus);
            // Perception is unchanged because the failed condition stopped the modifier.
            Assert.Equal(perception, (float)soldier.CharacterStats.Perception);
        }

        [Fact]
        public void AfterAWalkASoldiersRangeToMoveAndOverwatchKeepsHalfHisMaximumPointsForTheOverwatch()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            TacticalActor soldier = Soldier("Soldier_1");
            OverwatchAbility overwatch = soldier.GetAbility<OverwatchAbility>();

            // Of his 14 AP, a 4 m walk spends 4 (1 m an AP); the overwatch costs half of 14, so 3 m are left to move.
            soldier.CharacterStats.ActionPoints.Subtract(4f);
            Assert.Equal(3f, soldier.GetMaxMoveAndActRange(overwatch));
        }

        [Fact]
        public void AnActorEventWithNoTargetTransformIsEnclosedByARoofAboveTheActor()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            TacticalActor soldier = Soldier("Soldier_1");
            EnclosedSpaceFilterDef enclosed = ScriptableObject.CreateInstance<EnclosedSpaceFilterDef>();
            // The event is built with the soldier as both actor and target and a null target
            // transform, so the filter must use the actor's own position.
            var context = new TacActorEventContext(soldier, soldier, null);

            // With nothing above the soldier, open sky is not enclosed.
            Assert.False(enclosed.ShouldPlayEvent(context));
            // The roof is put on the Floor layer, 5 m above the soldier, with a 4 by 4 box
            // collider 0.2 thick that covers him.
            GameObject roof = new GameObject("Roof") { layer = UnityLayers.Floor.Index };
            roof.transform.position = soldier.Pos + new Vector3(0f, 5f, 0f);
            roof.AddComponent<BoxCollider>().size = new Vector3(4f, 0.2f, 4f);
            Assert.True(enclosed.ShouldPlayEvent(context));
        }

        [Fact]
        public void ARagdolledSoldierSetNonInteractableWhileForcedTargetableKeepsHisRagdoll()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            TacticalActor soldier = Soldier("Soldier_1");
            // Forced targetability is requested first, then ragdoll; the order sets up the case
            // that is checked.
            soldier.TacticalPerceptionBase.RequestForceTargetable();
            soldier.AddonsManager.SetRagdollMode(CollidersRagdollActivationMode.Ragdoll);

            // Making him non-interactable must not switch the colliders back from ragdoll.
            soldier.TacticalPerceptionBase.SetInteractable(false);
            Assert.Equal(CollidersRagdollActivationMode.Ragdoll, soldier.AddonsManager.CollidersRagdollMode);
        }

        [Fact]
        public void TheWeightedAdditionCombinerAveragesTheScoresSoALowOneDoesNotZeroThem()
        {
            var combiner = new AIWeightedAdditionConsiderationCombiner();
            // A score of 0 must not end the combining early, unlike a multiplying combiner.
            combiner.AddScore(0f);
            Assert.False(combiner.CanEarlyExit());
            combiner.AddScore(1f);
            combiner.AddScore(0.5f);
            // The average of 0, 1 and 0.5 is 1.5 divided by 3, or 0.5, compared to 3 decimal
            // places.
            Assert.Equal(0.5f, combiner.GetCombinedScore(), 3);
        }
    }
}
