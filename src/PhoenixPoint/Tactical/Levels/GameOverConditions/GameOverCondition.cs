using System.Linq;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.GameOverConditions
{
    /// <summary>
    /// Ends the battle from the factions' objectives. After every ability, death and new turn the
    /// objectives of the playing factions are evaluated: a failed defeat objective defeats its
    /// faction, and a faction whose victory objectives are all achieved wins. The game is over once
    /// a faction has won, or once no player-controlled faction is still playing.
    /// </summary>
    public class GameOverCondition : MonoBehaviour
    {
        private TacticalLevelController _level;

        public void Init(BaseDef def, DefRepository repo)
        {
            this._level = base.GetComponent<TacticalLevelController>();
            this._level.AbilityExecutedEvent += this.OnAbilityExecuted;
            this._level.ActorDeathEvent += this.OnActorDeath;
            this._level.NewTurnEvent += this.OnNewTurn;
        }

        public void Shutdown()
        {
            this._level.AbilityExecutedEvent -= this.OnAbilityExecuted;
            this._level.ActorDeathEvent -= this.OnActorDeath;
            this._level.NewTurnEvent -= this.OnNewTurn;
        }

        private void OnAbilityExecuted(TacticalAbility ability, object parameter)
        {
            this.CheckGameOver();
        }

        private void OnActorDeath(DeathReport deathReport)
        {
            this.CheckGameOver();
        }

        private void OnNewTurn(TacticalFaction prevFaction, TacticalFaction nextFaction)
        {
            this.CheckGameOver();
        }

        public void CheckGameOver()
        {
            if (this._level.IsGameOver)
            {
                return;
            }
            foreach (TacticalFaction faction in this._level.Factions.Where((TacticalFaction f) => f.State == TacFactionState.Playing).ToList())
            {
                faction.Objectives.Evaluate();
                if (faction.Objectives.Any((FactionObjective o) => o.IsDefeatObjective && o.State == FactionObjectiveState.Failed))
                {
                    faction.State = TacFactionState.Defeated;
                }
                else if (faction.Objectives.Any((FactionObjective o) => o.IsVictoryObjective)
                    && faction.Objectives.Where((FactionObjective o) => o.IsVictoryObjective).All((FactionObjective o) => o.State == FactionObjectiveState.Achieved))
                {
                    faction.State = TacFactionState.Won;
                }
            }
            TacticalFaction winner = this._level.Factions.FirstOrDefault((TacticalFaction f) => f.State == TacFactionState.Won);
            if (winner == null && this._level.Factions.Any((TacticalFaction f) => f.IsControlledByPlayer && f.State == TacFactionState.Playing))
            {
                return;
            }
            // The enemies of the winner that are still playing lose with it.
            if (winner != null)
            {
                foreach (TacticalFaction faction in this._level.Factions.Where((TacticalFaction f) => f.State == TacFactionState.Playing && f.GetRelationTo(winner) == FactionRelation.Enemy))
                {
                    faction.State = TacFactionState.Defeated;
                }
            }
            this._level.GameOver();
        }
    }
}
