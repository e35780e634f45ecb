/*
 * Declares a hair colour tag type with no data of its own. Like the eye colour tag, it extends
 * CustomizationColorTagDef and is flagged MutuallyExclusiveGameTag and
 * AddonMergeGameTagsWithManager.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "CustomizationHairColorTagDef", menuName = "Defs/Tags/CustomizationHairColorTagDef")]
    [Base.Serialization.General.SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class CustomizationHairColorTagDef : CustomizationColorTagDef
    {

    }
}
