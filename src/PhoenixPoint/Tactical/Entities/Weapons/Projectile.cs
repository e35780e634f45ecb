/*
 * Drives one fired projectile. Activate stores the shooter, weapon and ability, caches the
 * rigidbody and hands a ProjectileLogic the trajectory and the weapon's damage payload. The public
 * callbacks react to the stages of flight: start, per-step movement, hit and trajectory end. Child
 * objects named in the ProjectileDef are enabled, disabled or detached at those stages. IsActive
 * links the projectile to its LifetimeHelper. As an IDamageDealer, its damage and range queries go
 * to the weapon and the shooter's stats.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Eventus;
using Base.Levels;
using Base.ParticleSystems;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Eventus;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    public class Projectile : DefineableBehavior, IDamageDealer
    {
        protected Rigidbody _rigidbody;
        protected ProjectileLogic _logic;
        /// <summary>
        /// Throws until Setup or Activate has assigned TacticalActor.
        /// </summary>
        public SharedData SharedData
        {
            get
            {
                return this.TacticalActor.SharedData;
            }
        }
        public ProjectileDef ProjectileDef
        {
            get
            {
                return this.Def<ProjectileDef>();
            }
        }
        public bool IsActive { get; private set; }
        public Weapon Weapon { get; protected set; }
        public TacticalActor TacticalActor { get; protected set; }
        public TacticalAbility Ability { get; protected set; }
        /// <summary>
        /// _logic exists only after Activate, so this property and SpawnLineTrail fail before that.
        /// </summary>
        public Trajectory Trajectory
        {
            get
            {
                return _logic.Trajectory;
            }
        }

        /// <summary>
        /// Each access searches the children by the configured name again. Callers treat null as
        /// meaning that no such child exists.
        /// </summary>
        public Transform DisableOnStop
        {
            get
            {
                return base.transform.FindTransformInChildren(this.ProjectileDef.ObjectToDisableOnStop);
            }
        }

        public Transform DetachOnStop
        {
            get
            {
                return base.transform.FindTransformInChildren(this.ProjectileDef.ObjectToDetachOnStop);
            }
        }

        public Transform EnableOnHit
        {
            get
            {
                return base.transform.FindTransformInChildren(this.ProjectileDef.ObjectToEnableOnHit);
            }
        }
        /// <summary>
        /// Sets the owner without activating: no rigidbody, logic or IsActive. UpdateTransform and
        /// Trajectory still need Activate.
        /// </summary>
        public void Setup(TacticalActor tacticalActor, TacticalAbility ability, Weapon weapon)
        {
            TacticalActor = tacticalActor;
            Ability = ability;
            Weapon = weapon;
        }

        public void Activate(TacticalActor tacticalActor, Weapon weapon, Trajectory trajectory, TacticalAbility ability)
        {
            TacticalActor = tacticalActor;
            Weapon = weapon;
            IsActive = true;
            Ability = ability;
            _rigidbody = GetComponent<Rigidbody>();
            // The payload is read once here for the flight logic. The damage queries below read it
            // from the weapon again on each call.
            _logic = new ProjectileLogic(this, tacticalActor, weapon.GetDamagePayload());
            _logic.Activate(trajectory);
        }

        public override void Done()
        {
        }

        public void UpdateTransform(Vector3 pos, Vector3 dir, bool move)
        {
            // Taking the up vector from the current rotation keeps the projectile's roll instead
            // of snapping it to world up.
            Quaternion lookRotation = Quaternion.LookRotation(dir, _rigidbody.rotation * Vector3.up);
            // MovePosition and MoveRotation move the body through the physics step. The else
            // branch sets the pose directly, which teleports the body.
            if (move)
            {
                _rigidbody.MovePosition(pos);
                _rigidbody.MoveRotation(lookRotation);
            }
            else
            {
                _rigidbody.position = pos;
                _rigidbody.rotation = lookRotation;
            }
        }

        public void OnProjectileStart()
        {
            ParticleSystem particles = GetComponent<ParticleSystem>();
            if (particles != null)
            {
                particles.Play();
            }
            LifetimeHelper lifetimeHelper = GetComponent<LifetimeHelper>();
            if (lifetimeHelper != null)
            {
                // The helper is told to destroy the object once OnTrajectoryEnd clears IsActive.
                lifetimeHelper.AddShouldDestroyFunc(() => !this.IsActive);
            }
        }

        public void OnProjectileHit(CastHit hit)
        {
            GameUtl.GameComponent<PhoenixGame>().PushFasterPhysics();
            CollideWithMaterial(hit);
            Transform enableOnHit = this.EnableOnHit;
            if (enableOnHit != null)
            {
                enableOnHit.gameObject.SetActive(true);
            }
        }

        public void OnTrajectoryEnd()
        {
            // Destruction is delayed by TimeToLiveAfterStop; a value of 0 destroys the object at
            // the end of the frame.
            UnityEngine.Object.Destroy(base.gameObject, this.ProjectileDef.TimeToLiveAfterStop);
            SpawnLineTrail();
            Transform disableOnStop = this.DisableOnStop;
            if (disableOnStop != null)
            {
                disableOnStop.gameObject.SetActive(false);
            }
            Transform detachOnStop = this.DetachOnStop;
            if (detachOnStop != null)
            {
                // A detached child is no longer part of this hierarchy, so it outlives the delayed
                // destroy above.
                detachOnStop.SetParent(null);
            }
            IsActive = false;
        }

        private void CollideWithMaterial(CastHit hit)
        {
            GameObject effectPrefab = this.ProjectileDef.HitEffect.EffectPrefab;
            // When the effect prefab carries ParticleSpawnSettings, it spawns at the hit point and
            // is parented to the hit collider's transform. Otherwise the HitEffect spawns itself.
            // Both paths use the projectile's current rotation.
            if (effectPrefab != null && effectPrefab.GetComponent<ParticleSpawnSettings>() != null)
            {
                ParticleSpawnSettings spawnSettings = effectPrefab.GetComponent<ParticleSpawnSettings>();
                spawnSettings.Spawn(hit.Point, hit.Collider.transform, hit, new Quaternion?(base.transform.rotation));
                return;
            }
            this.ProjectileDef.HitEffect.Spawn(hit, base.transform.rotation);
        }

        private void SpawnLineTrail()
        {
            if (this.ProjectileDef.LineTrail != null)
            {
                Vector3 startPoint;
                Vector3 startDirection;
                // The trail is drawn as one straight line from the trajectory's start sample to
                // the projectile's final position.
                this.Trajectory.Sample(0f, out startPoint, out startDirection);
                LineScaler lineScaler = UnityEngine.Object.Instantiate<LineScaler>(this.ProjectileDef.LineTrail);
                lineScaler.SetLine(startPoint, base.transform.position);
            }
        }

        public void SendImpactEvents(DamageResult damageResult, Quaternion hitDirection)
        {
            // Hits without a collider raise none of the three events.
            if (damageResult.ImpactHit.Collider == null)
            {
                return;
            }
            EventusManager eventusManager = GameUtl.Game().GetComponent<EventusManager>();
            TacImpactEventContext tacImpactEventContext = new TacImpactEventContext(this, damageResult, hitDirection, this.Weapon);
            // The three events share one context and fire in this order: particles, material event
            // by name, then the general impact event. Unset defs and an empty name are skipped.
            if (this.ProjectileDef.ProjectileImpactParticlesEvent)
            {
                eventusManager.PlayEventDirect(this.ProjectileDef.ProjectileImpactParticlesEvent, tacImpactEventContext);
            }
            if (!string.IsNullOrEmpty(this.ProjectileDef.MaterialImpactEventName))
            {
                eventusManager.RaiseEvent(this.ProjectileDef.MaterialImpactEventName, tacImpactEventContext);
            }
            if (this.ProjectileDef.ImpactEvent)
            {
                eventusManager.PlayEventDirect(this.ProjectileDef.ImpactEvent, tacImpactEventContext);
            }
        }

        public DamagePayload GetDamagePayload()
        {
            return this.Weapon.GetDamagePayload();
        }

        public float GetDamage()
        {
            // The shooter's BonusAttackDamage is passed to the payload's damage generation.
            return this.GetDamagePayload().GenerateDamageValue(this.TacticalActor.CharacterStats.BonusAttackDamage);
        }

        public float GetMaxRange()
        {
            return this.Weapon.GetMaxRange();
        }

        public int GetProjectilesPerShot()
        {
            // The shooter's BonusProjectilesPerShot feeds the projectile count in the same way.
            return this.GetDamagePayload().GenerateProjectilesPerShot(this.TacticalActor.CharacterStats.BonusProjectilesPerShot);
        }

        public Weapon TryGetWeapon()
        {
            return this.Weapon;
        }

        public TacticalActor GetTacticalActor()
        {
            return this.TacticalActor;
        }
    }
}
