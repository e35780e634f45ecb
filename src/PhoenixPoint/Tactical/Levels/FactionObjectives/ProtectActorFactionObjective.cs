/*
 * Runtime objective that tracks every map actor carrying a tag and fails as soon as none of them
 * is alive. It can only be achieved once the owning faction has won with at least one of them
 * still alive. Each evaluation refreshes the total and surviving counts, and the completion ratio
 * and the formatted description and summary read those counts.
 */
using System; using System.Collections.Generic; using System.Linq; using Base.Core; using Base.Serialization.General; using PhoenixPoint.Common.Entities.GameTags; using PhoenixPoint.Common.Levels.Missions; using PhoenixPoint.Tactical.Entities;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType]
	public class ProtectActorFactionObjective : FactionObjective
	{
		/// <summary>
		/// ActorTag is serialized, while the counts and the actor list are rebuilt on every
		/// evaluation.
		/// </summary>
		[SerializeMember]		public GameTagDef ActorTag;		[SerializeMember]		private TacticalFactionDef _actorFactionDef;		public int TotalActors { get; private set; }		public int SurvivingActors { get; private set; }		private List<TacticalActorBase> _actors = new List<TacticalActorBase>();		protected ProtectActorFactionObjective()
		{
		}
		public ProtectActorFactionObjective(TacticalLevelController level, MissionObjectiveData data, TacticalFaction faction, GameTagDef actorTag) : base(data)
		{
			this._actorFactionDef = faction.TacticalFactionDef;
			this.ActorTag = actorTag;
		}
		public override bool IsInterestedInActor(TacticalActorBase actor)
		{
			return actor.GameTags.Contains(this.ActorTag);
		}
		/// <summary>
		/// Recounts from the map each time, so TotalActors reflects the tagged actors present right
		/// now.
		/// </summary>
		protected override FactionObjectiveState EvaluateObjective()
		{
			this._actors.Clear();
			this._actors.AddRange(ProtectActorFactionObjective.GetObjectiveActors(base.Level, this.ActorTag));
			this.TotalActors = this._actors.Count;
			// Example: three tagged actors with two alive gives SurvivingActors 2 and completion
			// 2/3.
			this.SurvivingActors = this._actors.Count((TacticalActorBase c) => c.IsAlive);
			bool allDead = this.SurvivingActors == 0;
			// With no tagged actors, SurvivingActors is 0, so the objective fails in both
			// branches.
			if (base.Faction.State == TacFactionState.Won)
			{
				if (!allDead)
				{
					return FactionObjectiveState.Achieved;
				}
				return FactionObjectiveState.Failed;
			}
			else
			{
				if (!allDead)
				{
					return FactionObjectiveState.InProgress;
				}
				return FactionObjectiveState.Failed;
			}
		}
		public override float GetCompletion()
		{
			// Before the first evaluation, or with no tagged actors, completion is reported as 1.
			if (this.TotalActors == 0)
			{
				return 1f;
			}
			return (float)this.SurvivingActors / (float)this.TotalActors;
		}
		public override string GetDescription()
		{
			if (this.Description != null)
			{
				// The localized text takes {0} as survivors and {1} as the total; the base text is
				// the fallback when none is set.
				return string.Format(this.Description.Localize(null), this.SurvivingActors, this.TotalActors);
			}
			return base.GetDescription();
		}
		public override string GetSummary()
		{
			if (this.Summary != null)
			{
				return string.Format(this.Summary.Localize(null), this.SurvivingActors, this.TotalActors);
			}
			return base.GetSummary();
		}
		/// <summary>
		/// Matches by tag across the whole map, whatever faction the actors belong to.
		/// </summary>
		public static IEnumerable<TacticalActorBase> GetObjectiveActors(TacticalLevelController level, GameTagDef actorTag)
		{
			return level.Map.GetActors<TacticalActorBase>((TacticalActorBase ac) => ac.GameTags.Contains(actorTag));
		}
	}
}
