/*
 * Data for an inventory component: the item defs that the component adds when its actor enters
 * play with AddItemsOnEnterPlay set, plus a list filter.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Items
{
    [CreateAssetMenu(fileName = "InventoryComponentDef", menuName = "Defs/Entities/InventoryComponent")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class InventoryComponentDef : ObjectDef
    {
        public ItemDef[] ItemDefs;

        public InventoryListFilterDef Filter;
    }
}
