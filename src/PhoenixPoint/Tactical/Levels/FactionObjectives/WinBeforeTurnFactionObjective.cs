/*
 * Objective the owning faction achieves only by reaching the Won state before a given turn. It
 * fails when that turn arrives, or when the faction has no actors able to win and none left to
 * deploy. TurnsRemaining is refreshed on each evaluation and shown through the description and
 * summary format strings.
 */
using Base.Serialization.General;
using UnityEngine;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    [SerializeType]
    public class WinBeforeTurnFactionObjective : FactionObjective
    {
        [SerializeMember]
        public int WinBeforeTurn;

        public int TurnsRemaining { get; private set; }

        public WinBeforeTurnFactionObjective() { }

        public WinBeforeTurnFactionObjective(MissionObjectiveData data, int turn)
            : base(data)
        {
            WinBeforeTurn = turn;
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
            // Example: with WinBeforeTurn 5, turn 3 gives 2 and turn 5 gives 0. Turn 5 fails even
            // if the faction has just won, because the turn check comes before the Won check.
            TurnsRemaining = WinBeforeTurn - Level.TurnNumber;
            if (TurnsRemaining <= 0)
            {
                return FactionObjectiveState.Failed;
            }
            // Any state other than Won, with time left, keeps the objective open.
            if (Faction.State != TacFactionState.Won)
            {
                return FactionObjectiveState.InProgress;
            }
            return FactionObjectiveState.Achieved;
        }
        public override string GetDescription()
        {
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
