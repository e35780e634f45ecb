/*
 * Tracks tactical-mission achievement progress. Start fetches the achievement tracker, the save
 * manager and the shared difficulty and tag definitions, and OnLevelStart subscribes handlers to
 * the level's game-over, actor-death, ability and new-turn events. Each handler passes the event
 * to per-achievement methods. Each method tests a condition, fetches the achievement by its string
 * key, and skips it if it is missing or already completed. Otherwise it sets, increments,
 * completes or extends the progress and stores it through the tracker. Per-soldier kill counts for
 * the current turn live in a list that is reset when the level's turn number changes, and
 * RecordInstanceData and ProcessInstanceData carry that list and the turn number through saves.
 */
using Base;
using Base.Achievements;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Saves;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Achievements
{
    /// <summary>
    /// Save payload for the tracker: the turn number at save time and the per-soldier kill counts
    /// gathered during that turn, so a reloaded mission can keep counting where it left off.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeAll)]
    public class TacAchievementTrackerInstanceData
    {
        public int Turn;
        public List<TacAchievementTracker.TacActorKillStats> KillStats = new List<TacAchievementTracker.TacActorKillStats>();
    }


    public class TacAchievementTracker : MonoBehaviour
    {
        /// <summary>
        /// Definitions assigned on the component; the mission-type ones are compared by reference
        /// against the running mission's type, and the class tags pick out the enemy kinds some
        /// achievements watch for.
        /// </summary>
        public TacMissionTypeDef HavenDefenseMissionTypeDef;
        public ClassTagDef SirenClassTagDef;
        public ClassTagDef FacehuggerClassTagDef;
        public ClassTagDef PriestClassTagDef;
        public TacMissionTypeDef PXFinalMissionTypeDef;
        /// <summary>
        /// Kill count for one actor within the current turn; entries are matched by actor reference
        /// in MultipleKillSingleSoldierProgress.
        /// </summary>
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeAll)]
        public class TacActorKillStats
        {
            public int Kills;

            public TacticalActor Actor;
        }

        /// <summary>
        /// Holds at most one entry per killing soldier and is cleared when the level moves to a new
        /// turn number.
        /// </summary>
        private List<TacActorKillStats> _actorKillStats = new List<TacActorKillStats>();

        private AchievementTracker _tracker;

        private TacticalLevelController _level;

        private PhoenixSaveManager _saveManager;

        /// <summary>
        /// Turn number the kill counts belong to; NewTurnEvent compares it with the level's current
        /// turn to decide whether to reset them.
        /// </summary>
        private int _turn;

        private GameTagDef _alienTag;

        private GameTagDef _humanTag;

        private GameDifficultyLevelDef _hardDifficulty;

        private GameDifficultyLevelDef _veryHardDifficulty;

        /// <summary>
        /// Hands over the live kill-stats list itself rather than a copy, together with the level's
        /// current turn number.
        /// </summary>
        public TacAchievementTrackerInstanceData RecordInstanceData()
        {
            return new TacAchievementTrackerInstanceData
            {
                KillStats = _actorKillStats,
                Turn = _level.TurnNumber
            };
        }

        /// <summary>
        /// Replaces the kill counts with the saved ones and restores the saved turn, so the next
        /// NewTurnEvent within that same turn number does not wipe them.
        /// </summary>
        public void ProcessInstanceData(TacAchievementTrackerInstanceData instanceData)
        {
            _actorKillStats.Clear();
            _actorKillStats.AddRange(instanceData.KillStats);
            _turn = instanceData.Turn;
        }

        /// <summary>
        /// Indexes 2 and 3 of the shared difficulty list are taken as hard and very hard, so the
        /// list needs at least four entries. The handlers use the fields set here, so Start has to
        /// have run before any level event arrives.
        /// </summary>
        public void Start()
        {
            _tracker = GameUtl.GameComponent<AchievementTracker>();
            _saveManager = GameUtl.GameComponent<PhoenixPoint.Common.Game.PhoenixGame>().SaveManager;
            SharedData sharedData = GameUtl.GameComponent<SharedData>();
            _hardDifficulty = sharedData.DifficultyLevels[2];
            _veryHardDifficulty = sharedData.DifficultyLevels[3];
            _alienTag = sharedData.SharedGameTags.AlienTag;
            _humanTag = sharedData.SharedGameTags.HumanTag;
        }
        /// <summary>
        /// Stores the level for the handlers, which read its turn number, mission and viewer
        /// faction, and subscribes them to its events.
        /// </summary>
        public void OnLevelStart(TacticalLevelController level)
        {
            this._level = level;
            this._level.GameOverEvent += new TacticalLevelController.GameOverEventHandler(this.GameOverEvent);
            this._level.ActorDeathEvent += new TacticalLevelController.ActorDeathHandler(this.ActorDeathEvent);
            this._level.AbilityActivatingEvent += new TacticalLevelController.AbilityEventHandler(this.AbilityActivatingEvent);
            this._level.AbilityExecutedEvent += new TacticalLevelController.AbilityEventHandler(this.AbilityExecutedEvent);
            this._level.NewTurnEvent += new TacticalLevelController.NewTurnEventHandler(this.NewTurnEvent);
        }
        /// <summary>
        /// Null means the key was not found; completed achievements are left untouched, so each
        /// handler stores progress only while it can still change.
        /// </summary>
        private bool ShouldUpdateAchievement(Achievement ach)
        {
            return ach != null && !ach.Completed;
        }

        /// <summary>
        /// The player is taken to be whichever faction the level view is showing.
        /// </summary>
        private TacticalFaction GetPlayerFaction()
        {
            return this._level.View.ViewerFaction;
        }

        /// <summary>
        /// An own soldier is a viewer-faction actor that also carries the human tag, which leaves
        /// out non-human units on the player's side.
        /// </summary>
        private bool IsActorOwnSoldier(TacticalActor actor)
        {
            return actor.IsFromViewerFaction && actor.HasGameTag(_humanTag);
        }

        /// <summary>
        /// A win only counts when the player faction has won and the mission's type is one of the
        /// level definition's final mission types; winning any other mission returns false.
        /// </summary>
        private bool IsGameWon()
        {
            TacticalFaction playerFaction = GetPlayerFaction();
            if (playerFaction.State != TacFactionState.Won)
            {
                return false;
            }
            var missionTypeDef = _level.TacMission.TacMissionDef.MissionData.MissionType;
            return _level.TacticalLevelControllerDef.FinalMissionTypeDefs.Contains(missionTypeDef);
        }

        /// <summary>
        /// Fires on every faction hand-over, so several times per turn number; counts are cleared
        /// only when the number actually changes, which keeps the kills a soldier made earlier in
        /// the same turn.
        /// </summary>
        private void NewTurnEvent(TacticalFaction prevFaction, TacticalFaction nextFaction)
        {
            if (this._level.TurnNumber != this._turn)
            {
                this._actorKillStats.Clear();
                this._turn = this._level.TurnNumber;
            }
        }
        /// <summary>
        /// Each check runs independently; all but the haven defense one return early unless
        /// IsGameWon holds.
        /// </summary>
        private void GameOverEvent(TacticalLevelController level)
        {
            PerfectHavenDefenseProgress();
            WinGameProgress();
            WinGameDifficultyProgress();
            WinGameEndingProgress();
        }
        private void ActorDeathEvent(DeathReport deathReport)
        {
            KillAliensProgress(deathReport);
            EnemyFallProgress(deathReport);
            MultipleKillSingleSoldierProgress(deathReport);
            KillJumpingFacehugger(deathReport);
        }
        /// <summary>
        /// Abilities without an actor are skipped because UseAbilitiesProgress reads the ability's
        /// actor and its faction. Evacuation is checked while the exit ability is activating rather
        /// than after it has run.
        /// </summary>
        private void AbilityActivatingEvent(TacticalAbility ability, object parameter)
        {
            if (!ability.TacticalActor)
            {
                return;
            }

            UseAbilitiesProgress(ability);

            if (ability is ExitMissionAbility)
            {
                EvacuateSoldierProgress(ability.TacticalActor);
            }
        }
        private void AbilityExecutedEvent(TacticalAbility ability, object parameter)
        {
            PriestMindControlMultipleProgress(ability);
        }
        /// <summary>
        /// Requires a haven defense mission won by the player, then scans every protect-structures
        /// and protect-actor objective, and any with completion below 1 blocks the award. For
        /// example a completion of 0.5 gives 1 - 0.5 = 0.5, which is at least float.Epsilon, so the
        /// method returns; only completions of 1 or more pass. A mission with no such objectives
        /// passes.
        /// </summary>
        public void PerfectHavenDefenseProgress()
        {
            var missionTypeDef = _level.TacMission.TacMissionDef.MissionData.MissionType;
            if (missionTypeDef != HavenDefenseMissionTypeDef)
            {
                return;
            }

            var faction = GetPlayerFaction();
            if (faction == null || faction.State != TacFactionState.Won)
            {
                return;
            }

            var oneMinusSomething = faction.Objectives.Where(
                o =>
                    o is ProtectKeyStructuresFactionObjective ||
                    o is ProtectActorFactionObjective
            ).Where(o => 1f - o.GetCompletion() >= float.Epsilon);

            if (oneMinusSomething.Any())
            {
                return;
            }

            var ach = _tracker.GetAchievement<BooleanAchievement>("PerfectHavenDefenese");
            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            ach.Progress = true;
            _tracker.StoreAchievementProgress(ach);
        }
        /// <summary>
        /// Counts one per alien killed by a player-faction killer; a null or destroyed killer is
        /// ignored.
        /// </summary>
        public void KillAliensProgress(DeathReport deathReport)
        {
            if (!deathReport.Actor.GameTags.Contains(_alienTag))
            {
                return;
            }

            if (!deathReport.Killer || deathReport.Killer.TacticalFaction != GetPlayerFaction())
            {
                return;
            }

            var ach = _tracker.GetAchievement<NumberAchievement>("KillAliens");
            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            ach.Progress += 1;
            _tracker.StoreAchievementProgress(ach);
        }

        /// <summary>
        /// Grants the boolean achievement when a siren-tagged actor dies to a player-faction
        /// killer.
        /// </summary>
        public void KillMindControllingSirenProgress(DeathReport deathReport)
        {
            if (!deathReport.Actor.HasGameTag(SirenClassTagDef))
            {
                return;
            }

            if (!deathReport.Killer || deathReport.Killer.TacticalFaction != GetPlayerFaction())
            {
                return;
            }

            var ach = _tracker.GetAchievement<BooleanAchievement>("KillSirenMC");
            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            ach.Progress = true;
            _tracker.StoreAchievementProgress(ach);
        }

        /// <summary>
        /// All conditions must hold: the dead actor is a facehugger in the middle of a mind control
        /// ability, and the killer belongs to the player faction and has an executing ability whose
        /// last target was an overwatch attack.
        /// </summary>
        public void KillJumpingFacehugger(DeathReport deathReport)
        {
            if (!deathReport.Actor.HasGameTag(FacehuggerClassTagDef))
            {
                return;
            }

            if (!deathReport.Actor.ExecutingAbilities.OfType<MindControlAbility>().Any())
            {
                return;
            }

            if (!deathReport.Killer || deathReport.Killer.ExecutingAbilities.Count == 0)
            {
                return;
            }

            if (deathReport.Killer.ExecutingAbilities[0].LastAbilityTarget.AttackType != AttackType.Overwatch)
            {
                return;
            }

            if (deathReport.Killer.TacticalFaction != GetPlayerFaction())
            {
                return;
            }

            var ach = _tracker.GetAchievement<BooleanAchievement>("KillFacehuggerOW");
            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            ach.Progress = true;
            _tracker.StoreAchievementProgress(ach);
        }

        /// <summary>
        /// Completes outright rather than counting up: the priest's release-control ability must
        /// list at least Max targets. With Max 3, two targets return early and three complete the
        /// achievement.
        /// </summary>
        public void PriestMindControlMultipleProgress(TacticalAbility ability)
        {
            if (!(ability is MindControlAbility))
            {
                return;
            }

            var actor = ability.TacticalActor;

            if (!actor || actor.TacticalFaction != GetPlayerFaction())
            {
                return;
            }

            if (!actor.HasGameTag(PriestClassTagDef))
            {
                return;
            }

            // Priests without a release-control ability give nothing to count and are skipped.
            var releaseControlAbility = actor.GetAbility<ReleaseControlAbility>();
            if (releaseControlAbility == null)
            {
                return;
            }

            var ach = _tracker.GetAchievement<NumberAchievement>("PriestMCEnemies");
            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            if (ach.Max > releaseControlAbility.GetTargets().Count())
            {
                return;
            }

            ach.Complete();
            _tracker.StoreAchievementProgress(ach);
        }

        /// <summary>
        /// Any fall death of an actor whose faction is an enemy of the player counts, whoever
        /// caused it.
        /// </summary>
        public void EnemyFallProgress(DeathReport deathReport)
        {
            if (deathReport.Actor.TacticalFaction.GetRelationTo(GetPlayerFaction()) != FactionRelation.Enemy)
            {
                return;
            }

            if (!deathReport.FromFall)
            {
                return;
            }

            var ach = _tracker.GetAchievement<BooleanAchievement>("EnemyFallDeath");

            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            ach.Progress = true;
            _tracker.StoreAchievementProgress(ach);
        }

        /// <summary>
        /// Records each distinct ability definition the player faction uses; AddNotContained
        /// returns false for one already listed, so repeats are not stored again.
        /// </summary>
        public void UseAbilitiesProgress(TacticalAbility ability)
        {
            if (ability.TacticalActor.TacticalFaction != GetPlayerFaction())
            {
                return;
            }

            var ach = _tracker.GetAchievement<DefListAchievement>("UseAllAbilities");

            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            if (ach.AddNotContained(ability.BaseDef))
            {
                _tracker.StoreAchievementProgress(ach);
            }
        }

        /// <summary>
        /// Counts kills per own soldier this turn, leaving out explosion deaths and non-enemy
        /// victims, and completes the achievement once one soldier reaches Max. Kills are counted
        /// even after the achievement is complete. With Max 4, a soldier's fourth non-explosive
        /// kill in one turn completes it.
        /// </summary>
        public void MultipleKillSingleSoldierProgress(DeathReport deathReport)
        {
            var playerFaction = GetPlayerFaction();

            // The 'as' cast yields null for killers that are not a TacticalActor, which the Unity
            // null check then rejects.
            var killer = deathReport.Killer as TacticalActor;
            if (!killer || !IsActorOwnSoldier(killer) || deathReport.Actor.TacticalFaction.GetRelationTo(playerFaction) != FactionRelation.Enemy)
            {
                return;
            }

            if (deathReport.FromExplosion)
            {
                return;
            }

            // The first kill of the turn creates the entry at zero, and the increment below brings
            // it to one.
            var stats = _actorKillStats.FirstOrDefault(s => s.Actor == killer);

            if (stats == null)
            {
                stats = new TacActorKillStats
                {
                    Actor = killer,
                    Kills = 0
                };
                _actorKillStats.Add(stats);
            }

            stats.Kills++;

            var ach = _tracker.GetAchievement<NumberAchievement>("KillEnemiesInTurn");

            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            if (stats.Kills < ach.Max)
            {
                return;
            }

            ach.Complete();
            _tracker.StoreAchievementProgress(ach);
        }

        /// <summary>
        /// Called as the exit ability activates; the soldier must be a human of the player's
        /// faction carrying a status named Bleed.
        /// </summary>
        public void EvacuateSoldierProgress(TacticalActor actor)
        {
            if (!IsActorOwnSoldier(actor))
            {
                return;
            }

            if (actor.Status.GetStatusByName("Bleed") == null)
            {
                return;
            }

            var ach = _tracker.GetAchievement<BooleanAchievement>("EvacBleeding");

            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            ach.Progress = true;
            _tracker.StoreAchievementProgress(ach);
        }

        public void WinGameProgress()
        {
            if (!IsGameWon())
            {
                return;
            }

            var ach = _tracker.GetAchievement<BooleanAchievement>("WinGameAny");

            if (!ShouldUpdateAchievement(ach))
            {
                return;
            }

            ach.Progress = true;
            _tracker.StoreAchievementProgress(ach);
        }

        /// <summary>
        /// Difficulty and ironman mode are read from the save manager. The ironman achievement is
        /// only reachable through the hard or very hard branches, because any other difficulty
        /// returns in the else branch; either of those with ironman on grants it.
        /// </summary>
        public void WinGameDifficultyProgress()
        {
            var difficulty = _saveManager.CurrentDifficulty;
            var ironmanMode = _saveManager.IsIronmanMode;

            if (!IsGameWon())
            {
                return;
            }

            if (difficulty == _hardDifficulty)
            {
                var achHard = _tracker.GetAchievement<BooleanAchievement>("WinGameHard");

                if (ShouldUpdateAchievement(achHard))
                {
                    achHard.Progress = true;
                    _tracker.StoreAchievementProgress(achHard);
                }
            }
            else if (difficulty == _veryHardDifficulty)
            {
                var achVeryHard = _tracker.GetAchievement<BooleanAchievement>("WinGameVeryHard");

                if (ShouldUpdateAchievement(achVeryHard))
                {
                    achVeryHard.Progress = true;
                    _tracker.StoreAchievementProgress(achVeryHard);
                }
            }
            else
            {
                return;
            }

            if (!ironmanMode)
            {
                return;
            }

            var achIronman = _tracker.GetAchievement<BooleanAchievement>("WinGameHard+Ironman");

            if (!ShouldUpdateAchievement(achIronman))
            {
                return;
            }

            achIronman.Progress = true;
            _tracker.StoreAchievementProgress(achIronman);
        }
        /// <summary>
        /// The PX achievement needs the PX final mission type. Every won final mission type is
        /// added to the endings list, which is stored only when the type was new.
        /// </summary>
        public void WinGameEndingProgress()
        {
            var missionTypeDef = _level.TacMission.TacMissionDef.MissionData.MissionType;
            if (!IsGameWon())
            {
                return;
            }

            if (missionTypeDef == PXFinalMissionTypeDef)
            {
                var ach = _tracker.GetAchievement<BooleanAchievement>("WinGamePX");
                if (ShouldUpdateAchievement(ach))
                {
                    ach.Progress = true;
                    _tracker.StoreAchievementProgress(ach);
                }
            }

            var allEndAch = _tracker.GetAchievement<DefListAchievement>("AllEndings");
            if (!ShouldUpdateAchievement(allEndAch))
            {
                return;
            }

            if(!allEndAch.AddNotContained(missionTypeDef))
            {
                return;
            }

            _tracker.StoreAchievementProgress(allEndAch);
        }
    }
}
