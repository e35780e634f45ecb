/*
 * Gender customisation tag used for the MaleTag and FemaleTag slots in GenderTags. It is flagged
 * MutuallyExclusiveGameTag and AddonMergeGameTagsWithManager.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "GenderTagDef", menuName = "Defs/Tags/Gender Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class GenderTagDef : CustomizationTagDef
    {
    }
}
