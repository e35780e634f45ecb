/*
 * Uniform tag subtype deriving directly from GameTagDef. It is flagged MutuallyExclusiveGameTag
 * and AddonMergeGameTagsWithManager like the appearance tags, despite not extending the
 * customisation base.
 */
using UnityEngine;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "UniformTagDef", menuName = "Defs/Tags/Uniform Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class UniformTagDef : GameTagDef
    {
    }
}
