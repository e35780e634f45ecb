/*
 * Item state tag subtype with no data, marked MutuallyExclusiveGameTag. It has no addon-merge
 * attribute.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "ItemStateTagDef", menuName = "Defs/Tags/Item State Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    public class ItemStateTagDef : GameTagDef
    {
    }
}
