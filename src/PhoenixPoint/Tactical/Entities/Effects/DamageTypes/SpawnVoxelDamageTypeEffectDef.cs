/*
 * Def for the voxel-spawning damage type; it adds no fields, so its inherited formula effect
 * drives the behaviour.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    [SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    [CreateAssetMenu(fileName = "SpawnVoxelDamageTypeEffectDef", menuName = "Defs/DamageTypes/SpawnVoxelDamageTypeEffect")]
    public class SpawnVoxelDamageTypeEffectDef : DamageTypeBaseEffectDef
    {     
    }
}
