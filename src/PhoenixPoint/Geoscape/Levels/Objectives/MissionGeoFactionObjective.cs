/*
 * Follows one mission and completes when the mission reports itself completed. The mission's site,
 * when it has one, is the only related actor, and the title is formatted with that site's name.
 * Assignment subscribes to the mission's completion event and, for updateable missions, also to
 * their end event; both lead to the same completion check, which only raises completion if
 * Mission.IsCompleted is true.
 */
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Entities;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Core;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class MissionGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        public readonly GeoMission Mission;
        private List<GeoSite> _assignedSites = new List<GeoSite>();

        public MissionGeoFactionObjective(GeoFaction givenByFaction, GeoMission mission) : base(givenByFaction)
        {
            Mission = mission;
        }

        private MissionGeoFactionObjective()
        {
            
        }

        public override string GetTitle()
        {
            // The base title is a format string, and {0} receives the mission site's localized
            // name, or nothing when the mission has no site.
            return string.Format(base.GetTitle(), Mission.Site?.LocalizedSiteName);
        }

        public override IEnumerable<GeoActor> GetRelatedActors()
        {
            // The list is reused between calls, so a result returned earlier is overwritten here.
            _assignedSites.Clear();
            if(Mission.Site != null)
            {
                _assignedSites.Add(Mission.Site);
            }
            return _assignedSites;
        }

        public override bool IsCompleted()
        {
            return Mission.IsCompleted;
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            Mission.OnMissionCompleted += OnMissionCompleted;
            // Only updateable missions expose an end event, so other missions skip this
            // subscription.
            if (Mission is GeoUpdateableMission)
            {
                ((GeoUpdateableMission)Mission).OnUpdateableMissionEnded += OnUpdateableMissionEnded;
            }
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            Mission.OnMissionCompleted -= OnMissionCompleted;
            // Mirrors the assignment so that both handlers are removed for updateable missions.
            if (Mission is GeoUpdateableMission)
            {
                ((GeoUpdateableMission)Mission).OnUpdateableMissionEnded -= OnUpdateableMissionEnded;
            }
        }

        private void OnMissionCompleted(GeoMission mission, GeoFactionReward reward)
        {
            CheckObjectiveCompletion();
        }

        private void OnUpdateableMissionEnded(GeoUpdateableMission mission)
        {
            CheckObjectiveCompletion();
        }
    }
}
