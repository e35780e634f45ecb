/*
 * Tracks a diplomatic point of interest that one faction holds toward another, and counts as
 * complete once no such point remains. Both faction definitions are resolved to live factions
 * through GeoLevel whenever the diplomacy state is needed, and the point of interest, if any, is
 * reported as the only related actor. Assignment subscribes to the giving faction's diplomacy
 * change event and unassignment removes it, and a change that clears the point of interest runs a
 * completion check.
 */
using System.Collections.Generic;
using PhoenixPoint.Geoscape.Entities;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    /// <summary>
    /// Point of interest objective is special one, given by faction only for player (so he can handle interactions).
    /// </summary>
    [SerializeType]
    public class DiplomaticGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        public readonly GeoFactionDef ForFaction;
        protected FactionDiplomacyState _diplomacyState;
        private List<GeoSite> _assignedSites = new List<GeoSite>();

        public FactionDiplomacyState DiplomacyState
        {
            get 
            {
                // When _diplomacyState is null the state is looked up again on every access rather
                // than stored.
                return _diplomacyState ?? GetFactionDiplomacyState();
            }
        }

        public DiplomaticGeoFactionObjective(GeoFaction givenByFaction, GeoFaction forFaction) : base(givenByFaction)
        {
            ForFaction = forFaction.Def;
        }

        private DiplomaticGeoFactionObjective()
        {
            
        }

        public override IEnumerable<GeoActor> GetRelatedActors()
        {
            // The same list instance is cleared and refilled on every call, so a caller holding an
            // earlier result sees it change.
            _assignedSites.Clear();
            var site = DiplomacyState?.PointOfInterest;
            if(site != null)
            {
                _assignedSites.Add(site);
            }
            return _assignedSites;
        }

        private FactionDiplomacyState GetFactionDiplomacyState()
        {
            var faction = GeoLevel.GetFaction(GivenByFaction);
            var forFaction = GeoLevel.GetFaction(ForFaction);
            return faction.Diplomacy.GetFactionDiplomacyState(forFaction);
        }

        public override bool IsCompleted()
        {
            // A missing diplomacy state also counts as complete, because the null-conditional then
            // yields null.
            return DiplomacyState?.PointOfInterest == null;
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            GeoLevel.GetFaction(GivenByFaction).Diplomacy.OnFactionDiplomaticObjectiveChanged += OnFactionDiplomaticObjectiveChanged;
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            GeoLevel.GetFaction(GivenByFaction).Diplomacy.OnFactionDiplomaticObjectiveChanged -= OnFactionDiplomaticObjectiveChanged;
        }

        #region Notifications from the world
        private void OnFactionDiplomaticObjectiveChanged(FactionDiplomacyState state, GeoSite oldPoi)
        {
            // Only clearing the point of interest can complete the objective; a change to a new
            // point is ignored here.
            if (state.PointOfInterest == null)
            {
                CheckObjectiveCompletion();
            }
        }
        #endregion
    }
}
