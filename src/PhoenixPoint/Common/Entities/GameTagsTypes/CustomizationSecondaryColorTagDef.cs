/*
 * Secondary colour counterpart of the primary colour tag, with no fields of its own. It extends
 * CustomizationColorTagDef and carries MutuallyExclusiveGameTag and AddonMergeGameTagsWithManager.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "CustomizationSecondaryColorTagDef", menuName = "Defs/Tags/CustomizationSecondaryColorTag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class CustomizationSecondaryColorTagDef : CustomizationColorTagDef
    {

    }
}
