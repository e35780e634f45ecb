/*
 * Primary colour variant of CustomizationColorTagDef with no fields of its own. Its type and
 * editor menu entry set it apart, and it is flagged MutuallyExclusiveGameTag and
 * AddonMergeGameTagsWithManager.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "CustomizationPrimaryColorTagDef", menuName = "Defs/Tags/CustomizationPrimaryColorTag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class CustomizationPrimaryColorTagDef : CustomizationColorTagDef
    {

    }
}
