/*
 * Editor template for MinContributionObjective that passes its configured threshold through
 * unchanged.
 */
using Base.Serialization.General; using UnityEngine;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType(InheritCustomCreateFrom = typeof(FactionObjectiveDef))]
	[CreateAssetMenu(fileName = "MinContributionObjectiveDef", menuName = "Defs/Levels/Missions/FactionObjectives/Minimum Contribution")]
	public class MinContributionObjectiveDef : FactionObjectiveDef
	{
		/// <summary>
		/// The default -1 makes the runtime objective use the shared MinimalContribution setting.
		/// </summary>
		[Header("Minimum Contribution")]		public int MinContributionPoints = -1;		protected override FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction)
		{
			return new MinContributionObjective(base.MissionObjectiveData, this.MinContributionPoints);
		}
	}
}
