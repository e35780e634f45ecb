/*
 * Counts destroyed sites each time mission rewards are applied for the faction. Every site in the
 * result's destroyed list is tested on its own. One is added when the site's owner faction, the
 * type of the result's related site and, if set, the site's alien base type all match the def. A
 * null faction or alien base filter, or GeoSiteType.None, accepts anything, so a mission that
 * destroys three matching sites adds three.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class DestroySiteResearchRequirement : ResearchRequirement
    {
        public DestroySiteResearchRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            faction.OnMissionApplyRewardEventHandler += OnMissionEnd;
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            faction.OnMissionApplyRewardEventHandler -= OnMissionEnd;
        }

        private void OnMissionEnd(GeoFactionRewardApplyResult result, GeoMission mission)
        {
            var destroySiteRequirementDef = (RequirementDef as DestroySiteResearchRequirementDef);

            foreach (var site in result?.DestroySites)
            {
                // Stays true when the def names no alien base type, so only the faction and type
                // checks apply.
                bool validByType = true;
                
                if (destroySiteRequirementDef.AlienBaseDef != null)
                {
                    // A site without a GeoAlienBase component yields null here, which fails the
                    // match whenever an alien base type is required.
                    validByType = site.GetComponent<GeoAlienBase>()?.AlienBaseTypeDef == destroySiteRequirementDef.AlienBaseDef;
                }

                // The type test reads the result's related site rather than the looped site, so it
                // gives the same answer for every destroyed site in one result.
                if ((destroySiteRequirementDef.FactionDef == null || 
                     site.Owner.Def == destroySiteRequirementDef.FactionDef) &&
                    (destroySiteRequirementDef.Type == GeoSiteType.None ||
                     destroySiteRequirementDef.Type == result.RelatedSite?.Type) && validByType)
                {
                    UpdateProgress(1);
                }
            }
        }
    }
}
