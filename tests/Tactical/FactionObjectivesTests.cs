/*
 * Builds a minimal game without any scene: a GameObject tagged as the game, holding a
 * DefRepository with an empty def list, SharedData and a PhoenixGame. Its current level carries a
 * TacticalMap and a TacticalLevelController, and one faction made from a def through the
 * repository is added to that level. xUnit builds a new instance for each test, so every test
 * starts with a faction that has no objectives, and Dispose destroys the game object afterwards.
 * The tests then check how objectives fail and add their follow-ups, and which objective an alien
 * base gives its residents.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Levels;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    // The game controller is found by its tag, so tests that build one run one at a time.
    [Collection("GameController")]
    public class FactionObjectivesTests : IDisposable
    {
        private readonly GameObject _game;
        private readonly TacticalFaction _faction;

        public FactionObjectivesTests()
        {
            _game = new GameObject("Game") { tag = Game.Tag };
            // The repository gets an empty def list, so Instantiate below runs without any loaded
            // data.
            DefRepository repo = _game.AddComponent<DefRepository>();
            repo.DefRepositoryDef = ScriptableObject.CreateInstance<DefRepositoryDef>();
            repo.DefRepositoryDef.AllDefs = new List<BaseDef>();
            _game.AddComponent<SharedData>();
            PhoenixGame game = _game.AddComponent<PhoenixGame>();
            GameObject levelObject = new GameObject("Tactical");
            // The level object is set as the game's current level, so code that looks up the
            // tactical level can find this controller.
            game.CurrentLevel = levelObject.AddComponent<Level>();
            levelObject.AddComponent<TacticalMap>();
            TacticalLevelController level = levelObject.AddComponent<TacticalLevelController>();

            // A faction with no actors on the map and no deploy zone left.
            TacticalFactionDef factionDef = ScriptableObject.CreateInstance<TacticalFactionDef>();
            factionDef.FactionDef = ScriptableObject.CreateInstance<PPFactionDef>();
            factionDef.FactionDef.name = "Phoenix_FactionDef";
            // Made through the repository, as the game makes its factions, rather than with new.
            _faction = repo.Instantiate<TacticalFaction>(factionDef);
            // The faction is linked to the level before it joins the level's list, so objectives
            // added later can reach the level through it.
            _faction.SetTacticalLevel(level);
            level.Factions.Add(_faction);
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(_game);
        }

        [Fact]
        public void AFactionWithNothingLeftFailsAndItsFollowUpsRunInTheSamePass()
        {
            // The turn limit is 5 for each of the three objectives; the first argument is left
            // null.
            WinBeforeTurnFactionObjective fallback = new WinBeforeTurnFactionObjective(null, 5);
            WinBeforeTurnFactionObjective reward = new WinBeforeTurnFactionObjective(null, 5);
            WinBeforeTurnFactionObjective objective = new WinBeforeTurnFactionObjective(null, 5)
            {
                NextOnFail = new FactionObjective[] { fallback },
                NextOnSuccess = new FactionObjective[] { reward },
                BaseExperienceReward = 100,
            };
            // Adding the objective to the faction's list is what sets its Faction.
            _faction.Objectives.Add(objective);
            Assert.Same(_faction, objective.Faction);

            // With no actors and no deploy zone left, the first evaluation fails the objective.
            _faction.Objectives.Evaluate();
            Assert.Equal(FactionObjectiveState.Failed, objective.State);
            // A failed objective earns 0, even though its base reward is 100.
            Assert.Equal(0, objective.GetActualExperienceReward());
            // Only the fail follow-up is appended; the success follow-up never joins the list.
            Assert.Equal(new FactionObjective[] { objective, fallback }, _faction.Objectives);
            // The appended fallback is evaluated in the same pass and fails for the same reason.
            Assert.Equal(FactionObjectiveState.Failed, fallback.State);
            Assert.Same(_faction, fallback.Faction);

            // A settled objective is not evaluated again, so its follow-ups are added only once.
            _faction.Objectives.Evaluate();
            Assert.Equal(2, _faction.Objectives.Count);
        }

        [Fact]
        public void AnAlienBasesResidentsWinByWipingOutTheirEnemiesAndLoseWhenWipedOut()
        {
            _faction.ParticipantKind = TacMissionParticipant.Residents;
            // SetupFactionObjectives reads each faction's participant kind, so the kind must be
            // set before the call.
            ScriptableObject.CreateInstance<AlienBaseMissionTypeDef>().SetupFactionObjectives(_faction.TacticalLevel);

            // Assert.Single checks that residents get exactly one objective.
            FactionObjective objective = Assert.Single(_faction.Objectives);
            Assert.IsType<WipeEnemyFactionObjective>(objective);
            Assert.True(objective.IsVictoryObjective);
            // The one objective decides both victory and defeat.
            Assert.True(objective.IsDefeatObjective);
        }
    }
}
