/*
 * Runtime objective that is achieved once every map actor carrying a given game tag is dead. It
 * fails early if the owning faction has no actor left that can win and none waiting to deploy. The
 * tag is serialized, so a loaded game rebuilds the same target set. Targets are looked up on each
 * evaluation, never cached.
 */
using System; using System.Collections.Generic; using System.Linq; using Base.Serialization.General; using PhoenixPoint.Common.Entities.GameTags; using PhoenixPoint.Common.Levels.Missions; using PhoenixPoint.Tactical.Entities; using UnityEngine;
namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
	[SerializeType]
	public class KillActorFactionObjective : FactionObjective
	{
		/// <summary>
		/// Tag that marks the actors to kill; it is filled by the two-argument constructor. The
		/// parameterless constructor is left for deserialization.
		/// </summary>
		[SerializeMember]		private GameTagDef _killTargetsGameTag;		public KillActorFactionObjective()
		{
		}
		public KillActorFactionObjective(MissionObjectiveData data, GameTagDef killTargetsTag) : base(data)
		{
			this._killTargetsGameTag = killTargetsTag;
		}
		public override bool IsInterestedInActor(TacticalActorBase actor)
		{
			return actor.HasGameTag(this._killTargetsGameTag);
		}
		/// <summary>
		/// Only checks the map and logs an error when no actor carries the tag; the objective is
		/// still added.
		/// </summary>
		public override void OnAdded(bool loadingGame)
		{
			if (!(from x in base.Level.Map.GetActors<TacticalActorBase>(null)
			where x.HasGameTag(_killTargetsGameTag)
			select x).Any<TacticalActorBase>())
			{
				Debug.LogError("Missing actor with tag '" + this._killTargetsGameTag.name + "' for KillActorFactionObjective");
			}
		}
		protected override FactionObjectiveState EvaluateObjective()
		{
			// A faction with no usable and no undeployed actors can no longer finish the job, so
			// this check takes priority over the targets.
			if (!base.Faction.HasTacActorsThatCanWin() && !base.Faction.HasUndeployedTacActors())
			{
				return FactionObjectiveState.Failed;
			}
			// With no tagged actors on the map the loop never runs, allDead stays true and the
			// objective counts as Achieved.
			bool allDead = true;
			foreach (TacticalActorBase target in this.GetTargets())
			{
				if (target.IsAlive)
				{
					allDead = false;
					break;
				}
			}
			if (!allDead)
			{
				return FactionObjectiveState.InProgress;
			}
			return FactionObjectiveState.Achieved;
		}
		protected IEnumerable<TacticalActorBase> GetTargets()
		{
			return from x in base.Level.Map.GetActors<TacticalActorBase>(null)
			where x.HasGameTag(this._killTargetsGameTag)
			select x;
		}
		public override string GetDescription()
		{
			// The format call has no arguments, so the localized text is returned as written once
			// the brace escapes are resolved.
			return string.Format(this.Description.Localize(null), Array.Empty<object>());
		}
		public override string GetSummary()
		{
			return string.Format(this.Summary.Localize(null), Array.Empty<object>());
		}
	}
}
