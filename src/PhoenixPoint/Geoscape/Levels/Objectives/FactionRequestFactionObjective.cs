/*
 * Tracks an aggression request one faction made about another, with its title and description
 * taken straight from the request. Assignment subscribes to the giving faction's request-removed
 * event, and unassignment removes it. When the removed request is this one and the diplomacy state
 * concerns the target faction, _completed is set and a completion check runs; since IsCompleted
 * only returns that flag, that check then raises completion.
 */
using PhoenixPoint.Geoscape.Entities;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class FactionRequestFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        public readonly FactionAggressionRequest FactionRequest;
        [SerializeMember]
        public readonly GeoFactionDef ForFaction;
        [SerializeMember]
        private readonly GeoFactionDef _forFaction;
        
        private bool _completed;

        public FactionRequestFactionObjective(GeoFaction givenByFaction, GeoFaction forFaction, FactionAggressionRequest request) : base(givenByFaction)
        {
            FactionRequest = request;
            _forFaction = forFaction.Def;
        }

        private FactionRequestFactionObjective()
        {
            
        }

        public override string GetTitle()
        {
            return FactionRequest.GetSummary();
        }

        public override string GetDescription()
        {
            return FactionRequest.GetDescription();
        }

        private FactionDiplomacyState GetFactionDiplomacyState()
        {
            var faction = GeoLevel.GetFaction(GivenByFaction);
            var forFaction = GeoLevel.GetFaction(ForFaction);
            return faction.Diplomacy.GetFactionDiplomacyState(forFaction);
        }

        public override bool IsCompleted()
        {
            return _completed;
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            GeoLevel.GetFaction(GivenByFaction).Diplomacy.OnAggressionRequestRemoved += Diplomacy_OnAggressionRequestRemoved;
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            GeoLevel.GetFaction(GivenByFaction).Diplomacy.OnAggressionRequestRemoved -= Diplomacy_OnAggressionRequestRemoved;
        }

        private void Diplomacy_OnAggressionRequestRemoved(GeoFaction faction, FactionDiplomacyState state, FactionAggressionRequest request)
        {
            // Both the target faction's party definition and the request must match; removals of
            // other requests leave the flag unset.
            if (state.Relation.WithParty == _forFaction.PPFactionDef && request == FactionRequest)
            {
                // Set before the check so that IsCompleted reports true when
                // CheckObjectiveCompletion calls it.
                _completed = true;
                CheckObjectiveCompletion();
            }
        }
    }
}
