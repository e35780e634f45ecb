/*
 * Event filter asset that lets an event play when the context carries at least one of the
 * configured tags.
 */
using Base.Defs;
using Base.Eventus;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTags
{
    [CreateAssetMenu(fileName = "HasTagsEventFilterDef", menuName = "Defs/Events/Has Tags Filter", order = 210)]
    [DontCreateDefaultDefInstance]
    public class HasTagsEventFilterDef : BaseEventFilterDef
    {
        public GameTagDef[] Tags;

        public override bool ShouldPlayEvent(BaseEventContext context)
        {
            // The context must implement IGameTagsProvider, as SimpleTagsEventContext does, or the
            // cast throws; an empty Tags array never lets the event play.
            var tagsProvider = ((IGameTagsProvider)context);
            return Tags.Any(t => tagsProvider.GameTags.Contains(t));
        }
    }
}
