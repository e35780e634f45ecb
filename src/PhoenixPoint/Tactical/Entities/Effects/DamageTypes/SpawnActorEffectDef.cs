/*
 * Configures which actor a spawn effect creates and how high it is placed when the spawn point
 * lands on another actor.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    [SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    [CreateAssetMenu(fileName = "SpawnActorDamageTypeEffectDef", menuName = "Defs/DamageTypes/SpawnActorDamageTypeEffect")]
    public class SpawnActorEffectDef : EffectDef
    {
        public TacActorDef TacActorDef;
        
        [Header("Spawn position offset on actor collision")]
        [Tooltip("If the spawn point is on another actor, then place the actor on this transform with the given offset and activate FallAbility")]
        public string SpawnTransformOnActorCollision = "EXT_AboveUnit";
        /// <summary>
        /// Lower bound on the spawn height above the floor after a collision.
        /// </summary>
        public float MinimumSpawnHeightOnCollision = 0.6f;
        /// <summary>
        /// Added to the carrier transform's height above the floor.
        /// </summary>
        public float VerticalOffset = 0.3f;
    }
}
