/*
 * Declares a colour tag type for eyes with no data of its own. It extends CustomizationColorTagDef
 * and carries the MutuallyExclusiveGameTag and AddonMergeGameTagsWithManager attributes for the
 * code that reads them.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "CustomizationEyeColorTagDef", menuName = "Defs/Tags/CustomizationEyeColorTagDef")]
    [Base.Serialization.General.SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class CustomizationEyeColorTagDef : CustomizationColorTagDef
    {

    }
}
