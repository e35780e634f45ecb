/*
 * Tag subtype with no data and no extra attributes. It adds only its own type and its own Level
 * Lock Tag menu entry.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "TacticalLevelLockTagDef", menuName = "Defs/Tags/Level Lock Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class TacticalLevelLockTagDef : GameTagDef
    {
    }
}
