/*
 * Holds one faction's live objectives and drives their lifecycle. Add binds an objective to the
 * faction, applies its deployment-point changes and faction effects on a fresh level, unlocks
 * tagged zones, and then calls OnAdded. Evaluate is the periodic pass: each in-progress objective
 * is evaluated, and when it finishes, its success or fail follow-ups are added. SetFaction must be
 * called before Add, Remove or Evaluate, because they all read Faction.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Linq; using System.Reflection; using UnityEngine; using PhoenixPoint.Common.Entities.GameTagsTypes; using PhoenixPoint.Common.Levels.Missions; using PhoenixPoint.Tactical.Entities; using PhoenixPoint.Tactical.Levels.ActorDeployment; using PhoenixPoint.Tactical.Levels.FactionEffects; using PhoenixPoint.Tactical.Levels.Missions;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	public class ObjectivesManager : IEnumerable<FactionObjective>, IEnumerable
	{
		/// <summary>
		/// Kept in insertion order; Evaluate relies on indices so that it can visit objectives
		/// appended during the same pass.
		/// </summary>
		private readonly List<FactionObjective> _objectives;
		public int Count
		{
			get
			{
				return _objectives.Count;
			}
		}
		public TacticalFaction Faction { get; private set; }
		public ObjectivesManager()
		{
			this._objectives = new List<FactionObjective>();
		}
		public void SetFaction(TacticalFaction faction)
		{
			this.Faction = faction;
		}
		/// <summary>
		/// The log line reads the faction's name, so Faction must already be set.
		/// </summary>
		public void Add(FactionObjective objective)
		{

			Debug.Log("Adding objective of type " + objective.GetType().Name + " with description " + ((((objective != null) ? objective.Description : null) != null) ? objective.Description.LocalizationKey : null) + " for faction " + this.Faction.TacticalFactionDef.GetName());
			objective.Faction = this.Faction;
			this._objectives.Add(objective);
			// Deployment-point and effect changes are skipped while a saved game loads, because
			// their results are already part of the saved state. Zone unlocking and OnAdded still
			// run every time.
			if (!this.Faction.TacticalLevel.IsLoadingSavedGame)
			{
				this.ModifyDeploymentPoints(objective.DeploymentPointsOnAdded);
				foreach (TacticalFactionEffectDef tacticalFactionEffectDef in objective.EffectsOnAdded)
				{
					TacticalFactionEffect.ApplyToFaction(objective.Faction.Repo, tacticalFactionEffectDef, this.Faction);
				}
			}
			this.UnlockZones(objective.UnlockOnAdded);
			// OnAdded runs last, so the objective sees its Faction set and the zones already
			// unlocked.
			objective.OnAdded(this.Faction.TacticalLevel.IsLoadingSavedGame);
		}
		public void AddRange(IEnumerable<FactionObjective> objectives)
		{
			foreach (FactionObjective factionObjective in objectives)
			{
				this.Add(factionObjective);
			}
		}
		public bool Remove(FactionObjective objective)
		{
			Debug.Log("Removing objective of type " + objective.GetType().Name + " with description " + ((((objective != null) ? objective.Description : null) != null) ? objective.Description.LocalizationKey : null) + " for faction " + this.Faction.TacticalFactionDef.GetName());
			// OnRemoving runs while Faction is still set, so it can undo effects on that faction.
			objective.OnRemoving();
			objective.Faction = null;
			return this._objectives.Remove(objective);
		}
		public void Evaluate()
		{
			// An index loop that re-reads Count picks up follow-ups appended by AddRange and
			// evaluates them in the same pass; a foreach would throw when the list changes.
			for (int index = 0; index < this._objectives.Count; index++)
			{
				FactionObjective obj = this._objectives[index];
				if (obj.State == FactionObjectiveState.InProgress)
				{
					FactionObjectiveState state = obj.Evaluate();
					if (state != FactionObjectiveState.InProgress)
					{
						// The branch is chosen from obj.State: only Achieved takes NextOnSuccess,
						// and any other finished state takes NextOnFail.
						FactionObjective[] objsToAdd = (obj.State == FactionObjectiveState.Achieved) ? obj.NextOnSuccess : obj.NextOnFail;
						this.AddRange(objsToAdd);
					}
				}
			}
		}
		private void ModifyDeploymentPoints(FactionObjective.DeploymentPointsModifier[] deploymentPointsModifiers)
		{
			foreach (FactionObjective.DeploymentPointsModifier deploymentPointsModifier in deploymentPointsModifiers)
			{
				// A None participant is logged as an error, but the lookup still runs and is
				// skipped if it finds no faction.
				if (deploymentPointsModifier.Participant == TacMissionParticipant.None)
				{
					Debug.LogError("Trying to modify deployment points for None participant!");
				}
				TacticalFaction tacticalFaction = this.Faction.TacticalLevel.GetTacticalFaction(deploymentPointsModifier.Participant);
				if (tacticalFaction != null)
				{
					TacParticipantSpawn participantSpawn = this.Faction.TacticalLevel.TacMission.GetParticipantSpawn(tacticalFaction);
					// Points are a percentage of the target faction's total. For example, a total
					// of 200 at 25 percent frees 50, lowering the used count by 50. A negative
					// percent raises the used count.
					float freedPoints = participantSpawn.DeploymentPointsTotal * deploymentPointsModifier.PointsToAddPercent / 100f;
					participantSpawn.DeploymentPointsUsed -= freedPoints;
					Debug.Log(string.Format("Modifying deployment points of {0} with {1} resulting in {2} used points.", tacticalFaction.TacticalFactionDef.GetName(), freedPoints, participantSpawn.DeploymentPointsUsed));
				}
			}
		}
		private void UnlockZones(TacticalLevelLockTagDef[] unlockTags)
		{
			if (unlockTags.Length != 0)
			{
				Debug.Log("Unlocking objective tags: " + string.Join(",", from t in unlockTags
				select ((t != null) ? t.name : null)));
			}
			// Locks on both deploy zones and exit zones are released, so the same tags can open
			// either kind.
			foreach (TacticalDeployZone tacticalDeployZone in this.Faction.TacticalLevel.Map.GetActors<TacticalDeployZone>(null))
			{
				foreach (TacticalObjectiveLock tacticalObjectiveLock in tacticalDeployZone.DeploymentLocks.OfType<TacticalObjectiveLock>())
				{
					tacticalObjectiveLock.Unlock(unlockTags);
				}
			}
			foreach (TacticalExitZone tacticalExitZone in this.Faction.TacticalLevel.Map.GetActors<TacticalExitZone>(null))
			{
				foreach (TacticalObjectiveLock tacticalObjectiveLock2 in tacticalExitZone.DeploymentLocks.OfType<TacticalObjectiveLock>())
				{
					tacticalObjectiveLock2.Unlock(unlockTags);
				}
			}
		}
		public IEnumerator<FactionObjective> GetEnumerator()
		{
			return this._objectives.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
