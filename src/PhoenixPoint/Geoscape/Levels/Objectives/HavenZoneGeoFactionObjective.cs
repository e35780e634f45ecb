/*
 * Watches one haven zone under construction and ends when the zone leaves the Building state or
 * its haven is gone. The haven's site is the only related actor while a haven exists. Assignment
 * subscribes to both the site's state changes and the zone's construction event; a site that stops
 * functioning or a finished construction leads to a completion check.
 */
using PhoenixPoint.Geoscape.Entities.Sites;
using System.Collections.Generic;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class HavenZoneGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        private GeoHavenZone _zone;

        public HavenZoneGeoFactionObjective(GeoFaction givenByFaction, GeoHavenZone zone) : base(givenByFaction)
        {
            _zone = zone;
        }

        private HavenZoneGeoFactionObjective()
        {
            
        }

        public override IEnumerable<GeoActor> GetRelatedActors()
        {
            // Without a haven nothing is yielded, so the sequence is empty.
            if(_zone.Haven == null)
            {
                yield break;
            }
            yield return _zone.Haven.Site;
        }

        public override bool IsCompleted()
        {
            // The objective counts as complete when there is no haven or when the zone is not in
            // the Building state.
            return _zone.Haven == null || _zone.State != GeoHavenZoneState.Building;
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            _zone.Haven.Site.StateChanged += Site_StateChanged;
            _zone.OnZoneConstructed += OnZoneConstructed;
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            // The haven may be gone by unassignment, so the site handler is only removed when one
            // remains; the zone handler is removed in every case.
            if (_zone.Haven != null)
            {
                _zone.Haven.Site.StateChanged -= Site_StateChanged;
            }
            _zone.OnZoneConstructed -= OnZoneConstructed;
        }

        private void OnZoneConstructed(GeoHavenZone zone)
        {
            // Construction takes the zone out of the Building state, so completion is checked
            // again.
            CheckObjectiveCompletion();
        }

        private void Site_StateChanged(GeoSite site)
        {
            if (site.State != GeoSiteState.Functioning)
            {
                CheckObjectiveCompletion();
            }
        }
    }
}
