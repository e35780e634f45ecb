/*
 * Holds a serialized list of sites that must all be inspected by the assigned faction; each
 * inspection report removes the site and re-checks completion, which is reached when the list is
 * empty. The faction reference is set on assignment and cleared on unassignment, so the handler
 * only runs between those calls.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class DiscoverSitesGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        private List<GeoSite> _sites;
        private GeoFaction _relatedFaction;

        public DiscoverSitesGeoFactionObjective(GeoFaction givenByFaction, IEnumerable<GeoSite> sites) : base(givenByFaction)
        {
            _sites = sites.ToList();
        }

        private DiscoverSitesGeoFactionObjective()
        {
            
        }

        public override bool IsCompleted()
        {
            return (_sites.Count == 0);
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            _relatedFaction = faction;
            _relatedFaction.OnSiteInspected += Faction_OnSiteInspected;
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            _relatedFaction.OnSiteInspected -= Faction_OnSiteInspected;
            _relatedFaction = null;
        }

        #region Notification from controller
        private void Faction_OnSiteInspected(GeoFaction controller, GeoSite site)
        {
            // Removing a site that is not in the list leaves the list unchanged, and the
            // completion check still runs.
            if(site.GetInspected(_relatedFaction))
            {
                _sites.Remove(site);
                CheckObjectiveCompletion();
            }
        }
        #endregion     
    }
}
