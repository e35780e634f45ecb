/*
 * Adds one to progress each time a haven zone of the def's zone type finishes building. When the
 * def names a faction, only that faction's haven completions are watched. Otherwise New Jericho,
 * Synedrion and Anu are watched together. The level controller is fetched on the first subscribe
 * or unsubscribe call and then reused.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using Base.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class HavenZoneBuiltResearchRequirement : ResearchRequirement
    {
        private GeoLevelController _level;

        public HavenZoneBuiltResearchRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            // Both this method and UnsubscribeEvents fill the cache if it is empty, so neither
            // depends on the other having run.
            if (_level == null)
                _level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            HavenZoneBuiltResearchRequirementDef requirementDef = RequirementDef as HavenZoneBuiltResearchRequirementDef;
            if (requirementDef.Faction != null)
                _level.GetFaction(requirementDef.Faction).OnHavenZoneCompleted += OnZoneBuilt;
            else
            {
                _level.NewJerichoFaction.OnHavenZoneCompleted += OnZoneBuilt;
                _level.SynedrionFaction.OnHavenZoneCompleted += OnZoneBuilt;
                _level.AnuFaction.OnHavenZoneCompleted += OnZoneBuilt;
            }
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            if (_level == null)
                _level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            HavenZoneBuiltResearchRequirementDef requirementDef = RequirementDef as HavenZoneBuiltResearchRequirementDef;
            // This must take the same branch as SubscribeEvents so that exactly the handlers added
            // there are removed.
            if (requirementDef.Faction != null)
                _level.GetFaction(requirementDef.Faction).OnHavenZoneCompleted -= OnZoneBuilt;
            else
            {
                _level.NewJerichoFaction.OnHavenZoneCompleted -= OnZoneBuilt;
                _level.SynedrionFaction.OnHavenZoneCompleted -= OnZoneBuilt;
                _level.AnuFaction.OnHavenZoneCompleted -= OnZoneBuilt;
            }
        }

        private void OnZoneBuilt(GeoFaction faction, GeoHaven haven, GeoHavenZone zone)
        {
            // The faction and haven arguments are not read; only the zone's def decides.
            if (zone.Def != (RequirementDef as HavenZoneBuiltResearchRequirementDef).HavenZoneDef)
                return;

            this.UpdateProgress(1);
        }
    }
}
