/*
 * Race customisation tag with an IsHuman flag that defaults to true. The shared AlienTag is of
 * this type, and the tag carries exclusivity and addon-merge attributes.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "RaceTagDef", menuName = "Defs/Tags/Race Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class RaceTagDef : CustomizationTagDef
    {
        public bool IsHuman = true;
    }
}
