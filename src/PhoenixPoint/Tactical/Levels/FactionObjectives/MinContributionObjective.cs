/*
 * Runtime objective that sums the contribution points of all the faction's tactical actors against
 * a threshold. While the faction is still playing, falling short only means the objective is in
 * progress. Once the faction's state changes, falling short means failure.
 */
using System.Linq; using Base.Core; using Base.Serialization.General; using PhoenixPoint.Common.Core; using PhoenixPoint.Common.Levels.Missions; using PhoenixPoint.Tactical.Entities;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType]
	public class MinContributionObjective : FactionObjective
	{
		/// <summary>
		/// The threshold; the constructor overwrites the default of 100 for any instance that is
		/// not deserialized.
		/// </summary>
		[SerializeMember]
		public int MinContributionPoints = 100;
		protected MinContributionObjective()
		{
		}
		public MinContributionObjective(MissionObjectiveData data, int minContributionPoints = -1) : base(data)
		{
			// Any negative value, including the default -1, is replaced by MinimalContribution
			// from the shared contribution settings.
			if (minContributionPoints < 0)
			{
				minContributionPoints = GameUtl.GameComponent<SharedData>().ContributionSettings.MinimalContribution;
			}
			this.MinContributionPoints = minContributionPoints;
		}
		public override bool IsInterestedInActor(TacticalActorBase actor)
		{
			return actor is TacticalActor && actor.TacticalFaction == base.Faction;
		}
		protected override FactionObjectiveState EvaluateObjective()
		{
			int totalContribution = 0;
			// Example: actors with 40, 30 and 20 points give 90, which is short of a threshold of
			// 100.
			foreach (TacticalActor tacticalActor in base.Faction.TacticalActors)
			{
				totalContribution += tacticalActor.Contribution.Contribution;
			}
			bool reached = totalContribution >= this.MinContributionPoints;
			// Reaching the threshold is Achieved at any time. Falling short is only final once the
			// faction has left the Playing state, so 90 of 100 gives InProgress mid-mission and
			// Failed afterwards.
			if (base.Faction.State == TacFactionState.Playing)
			{
				if (!reached)
				{
					return FactionObjectiveState.InProgress;
				}
				return FactionObjectiveState.Achieved;
			}
			else
			{
				if (!reached)
				{
					return FactionObjectiveState.Failed;
				}
				return FactionObjectiveState.Achieved;
			}
		}
	}
}
