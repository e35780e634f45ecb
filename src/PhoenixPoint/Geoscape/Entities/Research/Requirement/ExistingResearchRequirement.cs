/*
 * Tracks completion of one research, by the owning faction or by another faction named in the def.
 * GetFactionForTracking picks that faction and caches it. SubscribeEvents hooks its
 * research-completed event, and CheckState scans its research list for the target's completion
 * flag. A completion event adds one only when faction, research and optional tag all match. A null
 * def at initialization adds one to progress straight away.
 */
using System.Linq;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Base.Serialization.General;
using Base.Core;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class ExistingResearchRequirement : ResearchRequirement
    {
        private ExistingResearchRequirementDef _researchDef => (ExistingResearchRequirementDef)RequirementDef;
        /// <summary>
        /// Cached once resolved from the def's faction. It stays null when the def names none, so
        /// the owner _faction is returned each time.
        /// </summary>
        private GeoFaction _trackFaction;

        public override bool IsAStateRequirement => true;

        public ExistingResearchRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        public override void Initialize(ResearchRequirementDef def, GeoFaction faction, CompleteReqEventHandler onRequirementComplete, bool subscribeEvents = true)
        {
            base.Initialize(def, faction, onRequirementComplete, subscribeEvents);

            // With no def there is nothing to track, so one progress step is granted right after
            // base initialization.
            if (def == null)
            {
                UpdateProgress(1);
                return;
            }
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            GetFactionForTracking().Research.OnResearchCompleted += OnResearchCompleted;
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            GetFactionForTracking().Research.OnResearchCompleted -= OnResearchCompleted;
        }

        public override bool CheckState(GeoFaction faction)
        {
            // A requirement that is already completed skips the scan.
            if (IsCompleted)
                return true;

            var thisFaction = GetFactionForTracking();

            if (thisFaction.Research != null)
            {
                // The first element whose research def matches decides the result. A research
                // absent from the array gives false.
                for (int i = 0; i < thisFaction.Research.AllResearchesArray.Length; i++)
                {
                    ResearchElement researchElement = thisFaction.Research.AllResearchesArray[i];
                    if (researchElement.ResearchDef == _researchDef.Research)
                        return researchElement.IsCompleted;
                }
            }
            return false;
        }

        private GeoFaction GetFactionForTracking()
        {
            if (_trackFaction != null)
                return _trackFaction;

            if (_researchDef.Faction != null)
            {
                // The level controller maps the def's faction to its live faction instance, which
                // is then cached in _trackFaction.
                var geo_level_controller = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
                _trackFaction = geo_level_controller.GetFaction(_researchDef.Faction);
                return _trackFaction;
            }

            return _faction;
        }

        private void OnResearchCompleted(ResearchElement research)
        {
            // The faction test compares faction defs when the def names a faction, and faction
            // instances otherwise. A null Tag skips the tag check; otherwise the completed
            // research must carry that tag.
            if ((_researchDef.Faction != null ? (research.Faction.Def == _researchDef.Faction ? 1 : 0) : (research.Faction == _faction ? 1 : 0)) != 0 && research.ResearchDef == _researchDef.Research &&
                (_researchDef.Tag == null || research.ResearchDef.Tags.Contains(_researchDef.Tag)))
                UpdateProgress(1);
        }
    }
}
