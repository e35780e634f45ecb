/*
 * Faction tag subtype with no data. Unlike the functionality tag, it carries
 * MutuallyExclusiveGameTag, but it has no addon-merge attribute.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "FactionTagDef", menuName = "Defs/Tags/Faction Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    public class FactionTagDef : GameTagDef
    {

    }
}
