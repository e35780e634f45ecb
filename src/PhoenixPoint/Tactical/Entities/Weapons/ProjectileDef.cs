/*
 * Asset that configures projectiles. It holds how long a stopped projectile lingers, names of
 * child objects switched at stop or hit, a line trail, the hit effect and the impact events that
 * Projectile raises.
 */
using Base.Defs;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    [CreateAssetMenu(fileName = "ProjectileDef", menuName = "Defs/Entities/Projectile")]
    public class ProjectileDef : ObjectDef
    {
        [Header("Lifetime & Visuals")]
        public float TimeToLiveAfterStop;
        /// <summary>
        /// These three names are looked up among the projectile's children each time the matching
        /// Projectile property is read.
        /// </summary>
        public string ObjectToDisableOnStop;
        public string ObjectToDetachOnStop;
        public string ObjectToEnableOnHit;
        public LineScaler LineTrail;

        [Header("Projectile Specific Impact Event")]
        public TacticalEventDef ProjectileImpactParticlesEvent;
        public HitEffect HitEffect;
        public float ImpactForce = 250f;
        public float ImpactNormalDisplacement;
        public bool SpawnMaterialHitEffect = true;
        public bool SpawnMaterialHitDecal = true;

        [Header("Material Impact Event")]
        public string MaterialImpactEventName;

        [Header("Audio Impact Event")]
        public TacticalEventDef ProjectileImpactAudioEvent;
        public TacticalEventDef ImpactEvent;

        protected void OnEnable()
        {
            base.OnEnable();
            // Guarantees a HitEffect instance, so Projectile.CollideWithMaterial can read and
            // spawn it without a null check.
            if (HitEffect == null)
            {
                HitEffect = new HitEffect();
            }
        }
    }
}
