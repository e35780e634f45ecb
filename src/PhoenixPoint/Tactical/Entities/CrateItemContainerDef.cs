/*
 * Makes crate containers use CrateItemContainerInstanceData as their instance data, which is what
 * lets CrateItemContainer cast that data to save and restore the open state.
 */
using PhoenixPoint.Common.Entities.Addons;
using Base.Core;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Entities.Effects;
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.Serialization;
using Base.Entities.Effects.ApplicationConditions;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using Base.Entities;
using PhoenixPoint.Common.Entities;

namespace PhoenixPoint.Tactical.Entities
{
    [CreateAssetMenu(fileName = "CrateItemContainerDef", menuName = "Defs/Entities/CrateItemContainerDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class CrateItemContainerDef : ItemContainerDef
    {
        // Methods
        public override ActorInstanceData CreateInstanceData()
        {
            // Each call returns a new record whose IsOpen starts false.
            return new CrateItemContainerInstanceData();
        }
    }
}
