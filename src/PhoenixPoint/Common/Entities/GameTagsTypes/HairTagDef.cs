/*
 * Hair style customisation tag with no fields of its own. It carries MutuallyExclusiveGameTag and
 * AddonMergeGameTagsWithManager and inherits the display text.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "HairTagDef", menuName = "Defs/Tags/Hair Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class HairTagDef : CustomizationTagDef
    {

    }
}
