/*
 * Substance tag used for the OrganicTag and MetallicTag slots in SubstanceTags. It carries
 * AddonMergeGameTagsWithManager but no MutuallyExclusiveGameTag.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "SubstanceTypeTagDef", menuName = "Defs/Tags/Substance Type")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [AddonMergeGameTagsWithManager]
    public class SubstanceTypeTagDef : GameTagDef
    {
    }
}
