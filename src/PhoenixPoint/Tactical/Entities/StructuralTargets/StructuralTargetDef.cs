/*
 * Asset definition for structural targets. It holds the health and armor maximums that UpdateStats
 * uses when a target has no deployment, and it creates StructuralTargetInstanceData for saving.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    [CreateAssetMenu(fileName = "StructuralTargetDef", menuName = "Defs/Entities/StructuralTarget")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class StructuralTargetDef : TacticalActorBaseDef
    {
        public int MaxHealth;
        public int MaxArmor;

        /// <summary>
        /// Supplies the instance-data type that StructuralTarget casts to in ProcessInstanceData
        /// and RecordInstanceData.
        /// </summary>
        public override ActorInstanceData CreateInstanceData()
        {
            return new StructuralTargetInstanceData();
        }

    }
}
