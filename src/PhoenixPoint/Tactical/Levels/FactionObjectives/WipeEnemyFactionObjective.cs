/*
 * Objective achieved when every faction that was an enemy of the owner at first evaluation has no
 * actors able to win and none left to deploy. It fails first if the owner itself is in that state.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    [SerializeType]
    public class WipeEnemyFactionObjective : FactionObjective
    {
        private List<TacticalFaction> _enemyFactions;

        public WipeEnemyFactionObjective() { }

        public WipeEnemyFactionObjective(MissionObjectiveData data)
            : base(data)
        {
        }

        public override bool IsInterestedInActor(TacticalActorBase actor)
        {
            // Always false, so this objective reports no actor as relevant.
            return false;
        }

        protected override FactionObjectiveState EvaluateObjective()
        {
            if (!Faction.HasTacActorsThatCanWin() && !Faction.HasUndeployedTacActors())
            {
                return FactionObjectiveState.Failed;
            }
            if (_enemyFactions == null)
            {
                // The enemy list is cached on first evaluation, so factions whose relation changes
                // later, for example through ChangeRelationFactionEffect, are not picked up.
                _enemyFactions = Level.Factions.Where(f => f.GetRelationTo(Faction) == FactionRelation.Enemy).ToList();
            }

            // With no enemy factions the loop does nothing, and the objective is achieved at once.
            bool win = true;
            foreach (TacticalFaction item in _enemyFactions)
            {
                if (item.HasTacActorsThatCanWin() || item.HasUndeployedTacActors())
                {
                    win = false;
                    break;
                }
            }

            if (!win)
            {
                return FactionObjectiveState.InProgress;
            }
            else
            {
                return FactionObjectiveState.Achieved;
            }
        }
    }
}
