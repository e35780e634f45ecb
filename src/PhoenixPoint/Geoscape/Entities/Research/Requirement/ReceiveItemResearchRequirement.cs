/*
 * Counts items added to the faction's item storage that match the def's item and, optionally, its
 * tag. Progress rises by the added stack's count, so receiving five matching items at once adds
 * five. A faction without item storage gets no subscription.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;
using System;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.GameTags;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class ReceiveItemResearchRequirement : ResearchRequirement
    {
        public ReceiveItemResearchRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            if (faction.ItemStorage == null)
                return;
            faction.ItemStorage.ItemAdded += OnItemAdded;
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            if (faction.ItemStorage == null)
                return;
            faction.ItemStorage.ItemAdded -= OnItemAdded;
        }

        private void OnItemAdded(GeoItem item)
        {
            ReceiveItemResearchRequirementDef requirementDef = (ReceiveItemResearchRequirementDef)RequirementDef;

            // A null ItemDef accepts any item, leaving only the tag filter.
            if (item.ItemDef != requirementDef.ItemDef && requirementDef.ItemDef != null)
                return;

            // Example: with ItemDef null and Tag set, an added stack of 3 that carries the tag
            // adds 3, while one without the tag adds nothing.
            if (requirementDef.Tag == null || item.ItemDef.Tags.Contains(requirementDef.Tag))
                this.UpdateProgress(item.CommonItemData.Count);
        }
    }
}
