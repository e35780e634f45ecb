/*
 * Completes once the assigned faction has visited one particular Phoenix base site, taken from the
 * base at construction. The site is reported as the only related actor, and the title is formatted
 * with the base's localized location description. Assignment keeps the faction and subscribes to
 * its first-visit event; a first visit to this site triggers a completion check, and unassignment
 * unsubscribes and clears the faction.
 */
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class FindPhoenixBaseGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        private GeoSite _base;
        private GeoFaction _relatedFaction;

        public FindPhoenixBaseGeoFactionObjective(GeoFaction givenByFaction, GeoPhoenixBase @base) : base (givenByFaction)
        {
            this._base = @base.Site;
        }

        private FindPhoenixBaseGeoFactionObjective()
        {
            
        }

        public override string GetTitle()
        {
            return string.Format(Title.Localize(null), this._base.GetComponent<GeoPhoenixBase>().LocationDescription.Localize(null));
        }

        public override IEnumerable<GeoActor> GetRelatedActors()
        {
            yield return _base;
        }

        public override bool IsCompleted()
        {
            // Visits are checked against the faction stored at assignment.
            return _base.GetVisited(_relatedFaction);
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            _relatedFaction = faction;
            _relatedFaction.OnSiteFirstTimeVisitEventHandler += Faction_OnSiteFirstTimeVisited;
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            _relatedFaction.OnSiteFirstTimeVisitEventHandler -= Faction_OnSiteFirstTimeVisited;
            _relatedFaction = null;
        }

        private void Faction_OnSiteFirstTimeVisited(GeoFaction controller, GeoSite site)
        {
            // First visits to other sites are ignored.
            if(site == _base)
            {
                CheckObjectiveCompletion();
            }
        }
    }
}
