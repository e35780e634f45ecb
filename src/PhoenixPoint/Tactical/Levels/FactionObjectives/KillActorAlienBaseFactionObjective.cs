/*
 * Achieves the kill objective early once no enemy of the owning faction has actors that can still
 * win or actors waiting to deploy; otherwise the base kill-target check decides.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels.Missions;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    [SerializeType]
    public class KillActorAlienBaseFactionObjective : KillActorFactionObjective
    {
        /// <summary>
        /// Filled on the first evaluation and reused afterwards.
        /// </summary>
        private List<TacticalFaction> _enemyFactions;

		public KillActorAlienBaseFactionObjective()
		{
		}

		public KillActorAlienBaseFactionObjective(MissionObjectiveData data, GameTagDef killTargetsTag)
			: base(data, killTargetsTag)
		{
		}

		protected override FactionObjectiveState EvaluateObjective()
		{
            if (_enemyFactions == null)
            {
                _enemyFactions = Level.Factions.Where(f => f.GetRelationTo(Faction) == FactionRelation.Enemy).ToList();
            }

            // If there are no enemy factions, this stays true and the objective is achieved.
            bool allEnemiesDone = true;
            foreach (TacticalFaction enemyFaction in _enemyFactions)
            {
                // One such enemy keeps the objective open.
                if (enemyFaction.HasTacActorsThatCanWin() || enemyFaction.HasUndeployedTacActors())
                {
                    allEnemiesDone = false;
                    break;
                }
            }

            if (allEnemiesDone)
            {
                return FactionObjectiveState.Achieved;
            }
			// Falls back to the base check against the kill-target tag.
			return base.EvaluateObjective();
		}
	}
}
