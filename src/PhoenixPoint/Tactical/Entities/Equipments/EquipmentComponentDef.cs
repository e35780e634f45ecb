/*
 * Asset definition for EquipmentComponent; its single flag decides whether OnActorEnteredPlay
 * copies equipment found in the actor's addon tree into the inventory.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    [SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [CreateAssetMenu(fileName = "EquipmentComponentDef", menuName = "Defs/Entities/EquipmentComponent")]
    public class EquipmentComponentDef : InventoryComponentDef
    {
        [Tooltip("When initializing, will search the built addons tree for any equipment present and will equip them.\nUse this when you expect equipment/weapons to come from the body parts as sub addons.")]
        public bool ObtainFromBody;
    }
}
