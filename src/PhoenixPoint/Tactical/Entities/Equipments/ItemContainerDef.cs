/*
 * Asset definition for an item container actor: whether it is destroyed once emptied, the pivot
 * transform name used to place its item model, and whether items are shown as models. Its
 * instances store their state in ItemContainerInstanceData.
 */
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    [CreateAssetMenu(fileName = "ItemContainerDef", menuName = "Defs/Entities/ItemContainer")]
    [SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    public class ItemContainerDef : TacticalActorBaseDef
    {
        public bool DestroyWhenEmpty;

        public string ItemPivot = "EXT_ItemPivot";

        public bool UseItemModels;

        public override ActorInstanceData CreateInstanceData()
        {
            return new ItemContainerInstanceData();
        }
    }
}
