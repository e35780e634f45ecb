/*
 * Completes when one research element reaches the Completed state. Its title is a format string
 * filled with the research's display name, and its unlock requirements are read on first access to
 * Requirements and then cached. Assignment hooks the research's completion event, whose handler
 * runs a completion check that reads the research state.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    [SerializeType]
    public class ResearchGeoFactionObjective : GeoFactionObjective
    {
        [SerializeMember]
        public readonly ResearchElement Research;
        private List<ResearchRequirement> _requirements;

        public ResearchGeoFactionObjective(GeoFaction givenByFaction, ResearchElement research) : base(givenByFaction)
        {
            Research = research;
        }

        private ResearchGeoFactionObjective()
        {
            
        }

        public override string GetTitle()
        {
            return string.Format(base.GetTitle(), Research.ResearchDef.ViewElementDef.DisplayName1.Localize(null));
        }

        /// <summary>
        /// The list is built only on first access, so later changes to the unlock requirements are
        /// not reflected.
        /// </summary>
        public IEnumerable<ResearchRequirement> Requirements => _requirements ?? (_requirements = Research.GetUnlockRequirements().ToList());

        public override bool IsCompleted()
        {
            return Research.State == ResearchState.Completed;
        }

        public override void OnAssignedToFaction(GeoFaction faction)
        {
            Research.OnCompleted += Research_OnCompleted;
        }

        public override void OnUnassignedFromFaction(GeoFaction faction)
        {
            Research.OnCompleted -= Research_OnCompleted;
        }

        private void Research_OnCompleted(ResearchElement research)
        {
            CheckObjectiveCompletion();
        }
    }
}
