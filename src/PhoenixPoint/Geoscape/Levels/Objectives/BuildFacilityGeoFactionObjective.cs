/*
 * Completes once the Phoenix faction it is assigned to has a functioning facility of the stored
 * definition in any of its bases. Only a GeoPhoenixFaction assignee is tracked: assignment keeps
 * that faction and listens for facility state changes, and a change that leaves a matching
 * facility functioning runs a completion check. The facility definition is serialized but the
 * faction reference is not, so IsCompleted returns false until OnAssignedToFaction has run.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Sites;
using System.Linq;
using System;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class BuildFacilityGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        private PhoenixFacilityDef _facilityDef;

        public PhoenixFacilityDef FacilityDef => _facilityDef;

        private GeoPhoenixFaction _faction;

        public BuildFacilityGeoFactionObjective(GeoFaction givenByFaction, PhoenixFacilityDef facilityDef) : base(givenByFaction)
        {
            _facilityDef = facilityDef;
        }

        private BuildFacilityGeoFactionObjective()
        {
        }

        public override string GetTitle()
        {
            // Title is a format string whose {0} receives the facility's localized display name.
            return String.Format(Title.Localize(null), _facilityDef.ViewElementDef.DisplayName1.Localize(null));
        }

        public override bool IsCompleted()
        {
            if (_faction == null)
            {
                return false;
            }
            // Scans every facility in every base, so a matching facility in any state other than
            // Functioning does not count.
            return _faction.Bases.Any(b => b.Layout.Facilities.Any(f => f.Def == _facilityDef && f.State == GeoPhoenixFacility.FacilityState.Functioning));
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            if (!(faction is GeoPhoenixFaction))
            {
                return;
            }
            _faction = (GeoPhoenixFaction)faction;
            _faction.OnFactionFacilityStateChanged += OnFactionFacilityStateChanged;
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            if (!(faction is GeoPhoenixFaction))
            {
                return;
            }
            _faction.OnFactionFacilityStateChanged -= OnFactionFacilityStateChanged;
        }

        private void OnFactionFacilityStateChanged(GeoPhoenixFaction faction, GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState)
        {
            // Other facilities and other states are ignored; IsCompleted then rechecks all bases
            // rather than trusting this one event.
            if (facility.Def == _facilityDef && facility.State == GeoPhoenixFacility.FacilityState.Functioning)
            {
                CheckObjectiveCompletion();
            }
        }
    }
}
