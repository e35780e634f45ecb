/*
 * Holds the range and obstacle falloff settings for AttenuatingDamageTypeEffect and computes the
 * damage that results at a given distance.
 */
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    [SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    [CreateAssetMenu(fileName = "AttenuatingDamageTypeEffectDef", menuName = "Defs/DamageTypes/AttenuatingDamageTypeEffect")]
    public class AttenuatingDamageTypeEffectDef : DamageTypeBaseEffectDef
    {
        [Header("AttenuatingDamageTypeEffectDef")]
        public bool AttenuatesWithRange = true;

        public int DamageFalloffPerObstacle = 1;

        public int MinimumDamageAtMaxRange = 1;

        public bool UseActorPositionForDistanceChecks;

        public float CalcDamageAtDistance(float maxDamage, float maxRange, float distance, int obstacles = 0)
        {
            float attMult = Utl.AttenuationMultiplier(distance, maxRange);
            // The scaled damage is rounded up, reduced by DamageFalloffPerObstacle per obstacle
            // and never drops below MinimumDamageAtMaxRange; e.g. maxDamage 7 with a multiplier of
            // 0.5 gives ceil(3.5) = 4, two obstacles at falloff 1 leave 2, and Max(2, 1) returns
            // 2.
            return Mathf.Max(Mathf.Ceil(maxDamage * attMult) - obstacles * DamageFalloffPerObstacle, MinimumDamageAtMaxRange);
        }
    }
}
