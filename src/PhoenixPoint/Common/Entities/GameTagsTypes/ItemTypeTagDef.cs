/*
 * Item type tag subtype with no data. It is the base of ItemMaterialTagDef and the type of the
 * shared EvolvedBodypartTag.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "ItemTypeTagDef", menuName = "Defs/Tags/Item Type Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ItemTypeTagDef : GameTagDef
    {
    }
}
