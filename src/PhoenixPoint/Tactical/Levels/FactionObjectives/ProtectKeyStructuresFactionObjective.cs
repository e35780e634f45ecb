/*
 * Runtime objective that watches the structural targets with the shared key-structure tag
 * belonging to a faction. It weights their health by structural value into a percentage integrity,
 * and fails when every one of them is at zero health. It is achieved only if the faction wins
 * before that happens. The mission's starting integrity is read on each evaluation, and
 * completion, description and summary report against it.
 */
using System; using System.Collections.Generic; using System.Linq; using Base.Core; using Base.Serialization.General; using PhoenixPoint.Common.Core; using PhoenixPoint.Common.Entities.GameTagsTypes; using PhoenixPoint.Common.Levels.Missions; using PhoenixPoint.Tactical.Entities; using PhoenixPoint.Tactical.Entities.StructuralTargets;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType]
	public class ProtectKeyStructuresFactionObjective : FactionObjective
	{
		/// <summary>
		/// Only the faction def is serialized; both integrity values are recomputed by
		/// EvaluateObjective.
		/// </summary>
		[SerializeMember]		private TacticalFactionDef _keyStructuresFactionDef;		public int CurrentIntegrity { get; private set; }		public int StartingIngerity { get; private set; }		protected ProtectKeyStructuresFactionObjective()
		{
		}
		public ProtectKeyStructuresFactionObjective(TacticalLevelController level, MissionObjectiveData data, TacticalFaction faction) : base(data)
		{
			this._keyStructuresFactionDef = faction.TacticalFactionDef;
			// -1 means integrity is unknown, either before the first evaluation or when no key
			// structures exist.
			this.CurrentIntegrity = -1;
		}
		protected override FactionObjectiveState EvaluateObjective()
		{
			// The faction def is resolved to a live faction on every call, so structures are
			// recounted each time.
			List<StructuralTarget> keyStructures = ProtectKeyStructuresFactionObjective.GetKeyStructures(base.Level.GetTacticalFaction(this._keyStructuresFactionDef)).ToList<StructuralTarget>();
			int totalValue = 0;
			float weightedHealth = 0f;
			foreach (StructuralTarget structuralTarget in keyStructures)
			{
				totalValue += structuralTarget.StructuralValue;
				weightedHealth += structuralTarget.Health.Ratio * structuralTarget.StructuralValue;
			}
			// The mission's integrity fraction is scaled to a percentage, so 0.8 becomes 80.
			this.StartingIngerity = (int)(base.Level.TacMission.TacMissionDef.MissionData.StructuralTargetsIntegrity * 100f);
			// Destruction needs at least one valued structure and a weighted health within 1e-5 of
			// zero; with no structures the objective never fails this way.
			bool allDestroyed = totalValue > 0 && Base.Utils.Maths.Utl.Equals(weightedHealth, 0f, 1E-05f);
			// Example: values 3 and 1 at health ratios 0.5 and 1.0 give (1.5 + 1.0) * 100 / 4 =
			// 62.5, truncated to 62.
			this.CurrentIntegrity = ((totalValue == 0) ? -1 : ((int)(weightedHealth * 100f / totalValue)));
			// Only a won state can achieve the objective; otherwise it stays in progress until the
			// structures are destroyed.
			if (base.Faction.State == TacFactionState.Won)
			{
				if (!allDestroyed)
				{
					return FactionObjectiveState.Achieved;
				}
				return FactionObjectiveState.Failed;
			}
			else
			{
				if (!allDestroyed)
				{
					return FactionObjectiveState.InProgress;
				}
				return FactionObjectiveState.Failed;
			}
		}
		public override float GetCompletion()
		{
			// An unknown integrity, or a starting integrity of zero or less, reports 0 and avoids
			// dividing by zero.
			if (this.CurrentIntegrity == -1 || this.StartingIngerity <= 0)
			{
				return 0f;
			}
			// Example: a start of 80 and a current value of 62 give 1 - 18/80 = 0.775. A current
			// value at or above the start gives 1.
			return 1f - (float)Math.Max(0, this.StartingIngerity - this.CurrentIntegrity) / (float)this.StartingIngerity;
		}
		public override string GetDescription()
		{
			if (this.Description != null)
			{
				// The localized text receives the integrity percentage as {0}, which is -1 while
				// unknown.
				return string.Format(this.Description.Localize(null), this.CurrentIntegrity);
			}
			return base.GetDescription();
		}
		public override string GetSummary()
		{
			if (this.Summary != null)
			{
				return string.Format(this.Summary.Localize(null), this.CurrentIntegrity);
			}
			return base.GetSummary();
		}
		public static IEnumerable<StructuralTarget> GetKeyStructures(TacticalFaction keyStructureFaction)
		{
			// Filters the faction's own actors to structural targets carrying the shared
			// key-structure tag.
			StructuralTargetTypeTagDef keyStructureTag = CommonHelpers.GetSharedGameTags().KeyStructureTag;
			return from ac in keyStructureFaction.Actors.OfType<StructuralTarget>()
			where ac.GameTags.Contains(keyStructureTag)
			select ac;
		}
		public override bool IsInterestedInActor(TacticalActorBase actor)
		{
			// Any actor with the key-structure tag counts, whatever faction it belongs to.
			return actor.GameTags.Contains(CommonHelpers.GetSharedGameTags().KeyStructureTag);
		}
	}
}
