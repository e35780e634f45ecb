/*
 * Item classification tag subtype with no data. It adds only its own type and its own Tags menu
 * entry.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "ItemClassificationTagDef", menuName = "Defs/Tags/Item Classification Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ItemClassificationTagDef : GameTagDef
    {
    }
}
