/*
 * Adds one to progress each time the faction wins a mission whose def carries the same mission tag
 * as the requirement def. Wins arrive through the faction's mission-won event.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class MissionResearchRequirement : ResearchRequirement
    {
        private MissionResearchRequirementDef MissionReqDef => (MissionResearchRequirementDef)RequirementDef;

        public MissionResearchRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            faction.MissionWonEventHandler += OnMissionWon;
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            faction.MissionWonEventHandler -= OnMissionWon;
        }

        private void OnMissionWon(GeoFaction faction, GeoMission mission, GeoSite site)
        {
            // Tag defs are compared by reference, so a mission with another tag is ignored. So is
            // an untagged mission when the def has a tag.
            if (mission.MissionDef.Tag != MissionReqDef.MissionTagDef)
                return;

            UpdateProgress(1);
        }
    }
}
