/*
 * Tag subtype with no data. Its distinct type is the only thing that separates it from a plain
 * GameTagDef.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "HideBodyOnDeathTagDef", menuName = "Defs/Tags/Hide Body On Death TagDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class HideBodyOnDeathTagDef : GameTagDef
    {

    }
}
