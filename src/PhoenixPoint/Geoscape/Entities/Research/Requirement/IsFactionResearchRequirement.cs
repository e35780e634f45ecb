/*
 * Meets itself at initialization for the faction the def names, by setting progress to its total
 * after base initialization. Progress is left untouched for any other faction. It subscribes to no
 * events, so Initialize is its only source of progress.
 */
using PhoenixPoint.Geoscape.Levels;
using System;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class IsFactionResearchRequirement : ResearchRequirement
    {
        private IsFactionResearchRequirementDef _def => (IsFactionResearchRequirementDef)RequirementDef;

        public IsFactionResearchRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        public override void Initialize(ResearchRequirementDef def, GeoFaction faction, CompleteReqEventHandler onRequirementComplete, bool subscribeEvents = true)
        {
            base.Initialize(def, faction, onRequirementComplete, subscribeEvents);
            // Defs are compared, so any faction instance built from the named def passes.
            if (_def.Faction != faction.Def)
                return;
            Progress = Total;
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
        }
    }
}
