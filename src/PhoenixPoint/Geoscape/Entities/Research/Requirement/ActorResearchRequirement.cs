/*
 * Counts units of other factions that died in a mission as progress toward a research requirement.
 * SubscribeEvents and UnsubscribeEvents attach and detach OnMissionEnd on the faction's pre-result
 * mission event, so progress is only counted while subscribed. On each mission, OnMissionEnd scans
 * the faction results and keeps the dead tactical actor results. It adds one progress per unit
 * that passes the def's actor and tag checks. The checks themselves live in the static helpers of
 * ActorResearchRequirementDef, which both IsValidUnit overloads call.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
	public class ActorResearchRequirement : ResearchRequirement, IActorResearchRequirement
	{
		public ActorResearchRequirementDef ActorResearchRequirementDef => (ActorResearchRequirementDef)RequirementDef;

		public ActorResearchRequirement(ResearchRequirementDef def)
			: base(def)
		{
		}

		protected override void SubscribeEvents(GeoFaction faction)
		{
			faction.MissionPreResultApplyEventHandler += OnMissionEnd;
		}

		protected override void UnsubscribeEvents(GeoFaction faction)
		{
			faction.MissionPreResultApplyEventHandler -= OnMissionEnd;
		}

		private void OnMissionEnd(GeoFaction faction, GeoMission mission, GeoSite site)
		{
			GeoLevelController level = site.GeoLevel;
			ActorResearchRequirementDef actorResearchRequirementDef = ActorResearchRequirementDef;
			foreach (FactionResult factionResult in mission.Result.FactionResults)
			{
				// Skips the owning faction's own results. When the def names a Faction, only that
				// faction's results count; when it is null, every other faction counts. Example:
				// the def's Faction is null and the mission has results for the owner plus two
				// other factions, so the dead units of both other factions are checked.
				if (factionResult.FactionDef != _faction.Def.PPFactionDef && (!(ActorResearchRequirementDef.Faction != null) || !(factionResult.FactionDef != actorResearchRequirementDef.Faction)))
				{
					// Only TacActorUnitResult data marked not alive is counted, so surviving units
					// and other result types add nothing.
					foreach (TacActorUnitResult deadUnit in from t in factionResult.UnitResults.Select((UnitResult s) => s.Data).OfType<TacActorUnitResult>()
						where !t.IsAlive
						select t)
					{
						if (IsValidUnit(deadUnit))
						{
							UpdateProgress(1);
							if (IsCompleted)
							{
								// Stops counting this faction's dead once the requirement reports
								// completion.
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks a Geoscape unit against the def's Actor and Tag through
		/// ActorResearchRequirementDef.IsValidActor.
		/// </summary>
		public bool IsValidUnit(GeoTacUnit unit)
		{
			TacticalActorDef actor = ActorResearchRequirementDef.Actor;
			GameTagDef tag = ActorResearchRequirementDef.Tag;
			return ActorResearchRequirementDef.IsValidActor(unit, actor, tag);
		}

		public bool IsValidUnit(TacActorUnitResult unit)
		{
			// A result with no actor def cannot be matched, so it never counts.
			if (unit.TacticalActorBaseDef == null)
			{
				return false;
			}
			TacticalActorDef actor = ActorResearchRequirementDef.Actor;
			GameTagDef tag = ActorResearchRequirementDef.Tag;
			// Body parts, equipment and mounted equipment are pooled, and only TacticalItemDef
			// entries are kept, so a tag on any of them satisfies the Tag check.
			IEnumerable<TacticalItemDef> bodyparts = unit.BodypartItems.Concat(unit.EquipmentItems).Concat(unit.MountedEquipmentItems).Select((ItemData s) => s.ItemDef)
				.OfType<TacticalItemDef>();
			return ActorResearchRequirementDef.IsValidActorForTag(unit.TacticalActorBaseDef, bodyparts, actor, tag);
		}
	}
}
