/*
 * Narrows item type tags to materials. Its SerializeType inherits custom creation from
 * ItemTypeTagDef instead of BaseDef.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "ItemTypeTagDef", menuName = "Defs/Tags/Item Material Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(ItemTypeTagDef))]
    public class ItemMaterialTagDef : ItemTypeTagDef
    {
    }
}
