/*
 * Defines editor-configured objective templates that turn into live FactionObjective instances for
 * a tactical level. Each concrete subclass supplies GenerateObjective, and Instantiate copies the
 * shared settings onto the result. Instantiate also builds the follow-up objectives in
 * NextOnSuccess and NextOnFail, so the whole tree exists before the root is added. Process is the
 * entry point that resolves the participant's faction and adds the instantiated objective to it.
 * GetAllNextObjectives walks the same follow-up graph to list every def it can reach.
 */
using System; using System.Collections.Generic; using System.Linq; using Base.Defs; using Base.Serialization.General; using UnityEngine;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public abstract class FactionObjectiveDef : BaseDef
	{
		/// <summary>
		/// Inspector settings shared by every objective type; Instantiate copies most of them onto
		/// the runtime object, while MissionObjectiveData is handed over inside GenerateObjective.
		/// GetAllNextObjectives returns this def first, then does a depth-first walk over
		/// NextOnSuccess followed by NextOnFail. A def reachable by two routes is yielded once per
		/// route.
		/// </summary>
		[Header("Faction Objective")]		[Tooltip("For which participant is this objective")]		public PhoenixPoint.Common.Levels.Missions.TacMissionParticipant Participant = PhoenixPoint.Common.Levels.Missions.TacMissionParticipant.Player;		public PhoenixPoint.Common.Levels.Missions.MissionObjectiveData MissionObjectiveData;		[Tooltip("Mark achieving this objective is needed for victory")]		public bool IsVictoryObjective = true;		[Tooltip("Mark failing this objective will cause defeat")]		public bool IsDefeatObjective = true;		[Tooltip("Whether this objective is listed to player")]		public bool IsUiHidden;		[Tooltip("Whether this objective is listed to player in summary")]		public bool IsUiSummaryHidden;		[Tooltip("Add deployment points on objective added.")]		public FactionObjective.DeploymentPointsModifier[] DeploymentPointsOnAdded = new FactionObjective.DeploymentPointsModifier[0];		[Tooltip("Unlock level stuff locked by these tags.")]		public PhoenixPoint.Common.Entities.GameTagsTypes.TacticalLevelLockTagDef[] UnlockOnAdded = new PhoenixPoint.Common.Entities.GameTagsTypes.TacticalLevelLockTagDef[0];		[Tooltip("Execute effect when added.\nNOTE: will not be executed on deserialization.")]		public PhoenixPoint.Tactical.Levels.FactionEffects.TacticalFactionEffectDef[] EffectsOnAdded = new PhoenixPoint.Tactical.Levels.FactionEffects.TacticalFactionEffectDef[0];		public FactionObjectiveDef[] NextOnSuccess;		public FactionObjectiveDef[] NextOnFail;		protected abstract FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction);		public IEnumerable<FactionObjectiveDef> GetAllNextObjectives()
		{
			yield return this;
			// Concat keeps the order: every success branch, with its whole subtree, comes before
			// any fail branch.
			foreach(FactionObjectiveDef listenerOnPositive in NextOnSuccess.Concat(NextOnFail))
			{
				foreach(FactionObjectiveDef next in listenerOnPositive.GetAllNextObjectives())
				{
					yield return next;
				}
			}
		}
		/// <summary>
		/// Builds the objective and, recursively, its full tree of follow-ups, all bound to the
		/// same level and faction. The result is cast to T with "as", so it is null when the
		/// generated type is not a T.
		/// </summary>
		public FactionObjective Instantiate<T>(TacticalLevelController level, TacticalFaction faction) where T : FactionObjective
		{
			// A null faction falls back to the one matching Participant, and that faction is
			// passed on to every follow-up objective.
			if (faction == null) faction = level.GetTacticalFaction(Participant);
			FactionObjective objective = GenerateObjective(level, faction);
			objective.IsDefeatObjective = IsDefeatObjective;
			objective.IsVictoryObjective = IsVictoryObjective;
			objective.IsUiHidden = IsUiHidden;
			objective.DeploymentPointsOnAdded = DeploymentPointsOnAdded;
			objective.EffectsOnAdded = EffectsOnAdded;
			objective.UnlockOnAdded = UnlockOnAdded;
			// Follow-ups are built now but are only added to the faction when this objective stops
			// being in progress.
			objective.NextOnSuccess = NextOnSuccess.Select(delegate(FactionObjectiveDef objDef)
			{
				FactionObjective result = objDef.Instantiate<FactionObjective>(level, faction);
				return result;

			}).ToArray<FactionObjective>();
			objective.NextOnFail = NextOnFail.Select(delegate(FactionObjectiveDef objDef)
			{
				FactionObjective result = objDef.Instantiate<FactionObjective>(level, faction);
				return result;

			}).ToArray<FactionObjective>();
			return objective as T;
		}

		/// <summary>
		/// Returns false and adds nothing when the level has no faction for Participant.
		/// </summary>
		public bool Process(TacticalLevelController level)
		{
			TacticalFaction faction = level.GetTacticalFaction(Participant);
			if (faction == null)
			{
				return false;
			}
			FactionObjective objective = this.Instantiate<FactionObjective>(level, faction);
			faction.Objectives.Add(objective);
			return true;
		}
	}
}
