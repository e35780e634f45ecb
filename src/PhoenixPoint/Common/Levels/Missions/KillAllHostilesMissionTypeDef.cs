/*
 * Gives each faction that can still fight a wipe-enemy objective and a reward objective, but only
 * if at least one other faction treats it as an enemy. The wipe-enemy objective is a victory
 * objective for all of them and a defeat objective only for player-controlled factions.
 */
using System.Linq;
using Base;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "KillAllHostilesMissionTypeDef", menuName = "Defs/Levels/Missions/KillAllHostilesMissionTypeDef")]
	public class KillAllHostilesMissionTypeDef : TacMissionTypeDef
	{
		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			foreach (TacticalFaction faction in tacticalLevel.Factions)
			{
				// A faction qualifies if it has actors that can win or actors not yet deployed.
				if (faction.HasTacActorsThatCanWin() || faction.HasUndeployedTacActors())
				{
					// Counts the factions whose relation to this faction is Enemy. Projecting them
					// to their defs does not change the count, so any enemy at all is enough.
					if ((from f in tacticalLevel.Factions.Where((TacticalFaction p) => p.GetRelationTo(faction) == FactionRelation.Enemy)
					select f.TacticalFactionDef).ToList<TacticalFactionDef>().Count > 0)
					{
						faction.Objectives.Add(new WipeEnemyFactionObjective(this.KillAllObjectiveData)
						{
							IsDefeatObjective = faction.IsControlledByPlayer,
							IsVictoryObjective = true
						});
						TacMissionTypeDef.AddMinContributionObjective(faction, this.BaseRewardObjective, -1);
					}
				}
			}
		}

		public MissionObjectiveData KillAllObjectiveData;

		public MissionObjectiveData BaseRewardObjective;
	}
}
