/*
 * Ties an objective to a game event by its ID, exposing the event's current location as a related
 * site when the event system finds one. Completion reads the serialized _completed flag, and
 * assignment and unassignment subscribe to nothing.
 */
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Entities;
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class EventGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        public readonly string EventID;

        [SerializeMember]
        private bool _completed;
        private List<GeoSite> _assignedSites = new List<GeoSite>();

        public EventGeoFactionObjective(GeoFaction givenByFaction, string eventID) : base(givenByFaction)
        {
            EventID = eventID;
        }

        private EventGeoFactionObjective()
        {
            
        }

        public override IEnumerable<GeoActor> GetRelatedActors()
        {
            // The same list is cleared and refilled per call, so it holds at most one site and
            // changes under callers that keep a reference.
            _assignedSites.Clear();
            var site = GeoLevel.EventSystem.FindEventLocation(EventID);
            if(site != null)
            {
                _assignedSites.Add(site);
            }
            return _assignedSites;
        }

        public override bool IsCompleted()
        {
            return _completed;
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
        }
    }
}
