/*
 * Tracks functioning sites of one type on the map, optionally only those a given faction has
 * inspected, and counts as complete once none remain. GetRelatedActors builds that filtered set on
 * every call, and IsCompleted and GetTitle both reuse it, so completion means the set is empty and
 * the title shows its current size. Assignment subscribes to the map's inspection and state
 * events, and unassignment removes the same handlers. An inspection change only raises an update
 * through UpdateObjective, while a site leaving the Functioning state runs a completion check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class ActiveSitesGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        public GeoSiteType SiteType;

        [SerializeMember]
        public GeoFactionDef InspectedByFaction;

        private ActiveSitesGeoFactionObjective()
        {
            
        }

        public ActiveSitesGeoFactionObjective(GeoFaction givenByFaction) : base(givenByFaction)
        {
        }

        public override IEnumerable<GeoActor> GetRelatedActors()
        {
            // The query is lazy, so the filter runs again each time the result is enumerated, and
            // IsCompleted and GetTitle see current site states.
            IEnumerable<GeoSite> sites = from s in GeoLevel.Map.SitesByType[SiteType] where s.State == GeoSiteState.Functioning select s;
            // With no inspecting faction set, every functioning site of the type counts.
            if (InspectedByFaction != null)
            {
                GeoFaction inspectedByFaction = GeoLevel.GetFaction(InspectedByFaction);
                return from s in sites where s.GetInspected(inspectedByFaction) select s;
            }
            return sites;
        }

        public override bool IsCompleted()
        {
            return !GetRelatedActors().Any();
        }

        public override string GetTitle()
        {
            // The base title is a format string whose {0} receives the number of sites still in
            // the set.
            return string.Format(base.GetTitle(), this.GetRelatedActors().Count());
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            GeoLevel.Map.SiteInspectedChanged += Map_SiteInspectedChanged;
            GeoLevel.Map.SiteStateChanged += Map_SiteStateChanged;
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            GeoLevel.Map.SiteInspectedChanged -= Map_SiteInspectedChanged;
            GeoLevel.Map.SiteStateChanged -= Map_SiteStateChanged;
        }

        private void Map_SiteInspectedChanged(GeoSite site, GeoFaction value)
        {
            // Only functioning sites of this type cause a refresh.
            if(site.Type == this.SiteType && site.State == GeoSiteState.Functioning)
            {
                // Only a change reported for the filtering faction itself triggers a refresh.
                if(this.InspectedByFaction == null || GeoLevel.GetFaction(this.InspectedByFaction) != value)
                {
                    return;
                }
                this.UpdateObjective();
            }
        }

        private void Map_SiteStateChanged(GeoSite site)
        {
            // A site that stops functioning may have been the last one in the set, so completion
            // is checked rather than only refreshed.
            if(site.Type == this.SiteType && site.State != GeoSiteState.Functioning)
            {
                this.CheckObjectiveCompletion();
            }
        }
    }
}
