/*
 * Mission tag subtype with no data. It adds only a distinct type and its own editor menu entry for
 * creating assets.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "MissionTagDef", menuName = "Defs/Tags/Mission Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class MissionTagDef : GameTagDef
    {
    }
}
