/*
 * Objective achieved once the owning faction has lasted a set number of turns. It fails if the
 * faction runs out of actors that can win and has none left to deploy. When added, it finds or
 * applies the shared survive effect on the faction, whose TurnApplied marks the start of the
 * count, and it removes that effect when the objective is removed. TurnsRemaining is recomputed on
 * each evaluation and fed into the localized description and summary.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using UnityEngine;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.FactionEffects;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    [SerializeType]
    public class SurviveTurnsFactionObjective : FactionObjective
    {
        [SerializeMember]
        public int SurviveTurns;

        public int TurnsRemaining { get; private set; }

        private List<TacticalFaction> _enemyFactions;

        private TacticalFactionEffect _surviveEffect;

        public SurviveTurnsFactionObjective() { }

        public SurviveTurnsFactionObjective(MissionObjectiveData data, int turns)
            : base(data)
        {
            SurviveTurns = turns;
        }

        public override void OnAdded(bool loadingGame)
        {
            var surviveEffectDef = CommonHelpers.GetSharedGameTags().SurviveObjectiveEffectDef;
            // Reusing an existing effect keeps its stored TurnApplied. Applying a new one would
            // start the count from the current turn.
            _surviveEffect = Faction.GetFactionEffects(e => e.TacticalFactionEffectDef == surviveEffectDef).FirstOrDefault();
            if (_surviveEffect == null)
            {
                _surviveEffect = TacticalFactionEffect.ApplyToFaction(Faction.Repo, surviveEffectDef, Faction);
            }
        }

        public override void OnRemoving()
        {
            Faction.RemoveFactionEffect(_surviveEffect);
        }

        public override bool IsInterestedInActor(TacticalActorBase actor)
        {
            return actor.TacticalFaction == Faction;
        }

        protected override FactionObjectiveState EvaluateObjective()
        {
            if (!Faction.HasTacActorsThatCanWin() && !Faction.HasUndeployedTacActors())
            {
                return FactionObjectiveState.Failed;
            }
            // When the effect was applied on turn 0, the current turn counts as survived: with
            // SurviveTurns 5, turn 1 leaves 5 and turn 5 leaves 1. Otherwise, for an effect
            // applied on turn 2, turn 4 leaves 5-(4-2)=3.
            TurnsRemaining = _surviveEffect.TurnApplied == 0
                ? SurviveTurns - Level.TurnNumber + 1
                : SurviveTurns - (Level.TurnNumber - _surviveEffect.TurnApplied);
            // Clamped so the displayed count never goes below zero.
            TurnsRemaining = Mathf.Max(TurnsRemaining, 0);
            if (TurnsRemaining <= 0)
            {
                return FactionObjectiveState.Achieved;
            }

            if (_enemyFactions == null)
            {
                _enemyFactions = Level.Factions.Where(f => f.GetRelationTo(Faction) == FactionRelation.Enemy).ToList();
            }
            return FactionObjectiveState.InProgress;
        }

        public override string GetDescription()
        {
            // Description is used as a format string, with the remaining turns as argument {0}.
            return this.Description == null
                ? base.GetDescription()
                : string.Format(this.Description?.Localize(), this.TurnsRemaining);
        }

        public override string GetSummary()
        {
            return this.Summary == null
                ? base.GetSummary()
                : string.Format(this.Summary?.Localize(), this.TurnsRemaining);
        }
    }
}
