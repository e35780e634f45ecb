/*
 * Adapts a destructable object to the IDamageReceiver interface. Health runs from 0 up to the
 * object's toughness. Each hit subtracts its health damage, and the destroy callback runs when
 * health falls below a small tolerance. The receiver reports no actor, parent or armor, and it
 * applies every damage type at full strength.
 */
using System;
using Base.Entities.Statuses;
using Base.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    public class DestructableDamageReceiver :
         IDamageReceiver
    {
        /// <summary>
        /// chainedExplosion is true when the damage source traces back to a Breakable.
        /// </summary>
        public delegate void DestroyHandler(Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, bool chainedExplosion);

        private const float Tolerance = 1e-05f;

        private DestructableBase _destructable;
        private readonly StatusStat _health = new StatusStat();
        private DestroyHandler _destroyAction;
        private Transform _aimPoint;

        public DestructableDamageReceiver(DestructableBase destructable, Transform aimPoint, DestroyHandler destroyAction)
        {
            _destructable = destructable;
            _destroyAction = destroyAction;
            _aimPoint = aimPoint;

            _health.SetMin(0);
            // The maximum comes from GetToughness, so it is 3 when no def supplies a value.
            _health.SetMax(_destructable.GetToughness());
            _health.SetToMax();
            _health.SetMinimumDelta(_health.Max);
        }
        public void DestroyAimPoint()
        {
            UnityEngine.Object.Destroy(_aimPoint.gameObject);
        }
        public TacticalActorBase GetActor()
        {
            return null;
        }

        public IDamageReceiver GetParent()
        {
            return null;
        }

        public StatusStat GetHealth()
        {
            return _health;
        }

        public StatusStat GetArmor()
        {
            return null;
        }

        public DamageApplicationType GetApplicationType()
        {
            return DamageApplicationType.Object;
        }

        public Transform GetAimPoint()
        {
            return _aimPoint;
        }

        public string GetSlotName()
        {
            return "DestructableObject";
        }

        public string GetDisplayName()
        {
            return "";
        }

        public void ApplyDamage(DamageResult damageResult)
        {
            // Once health is depleted, later hits return here, so the destroy callback does not
            // run again for this receiver.
            if (_health.Value < Tolerance)
            {
                return;
            }
            if (DamageLogging.LogEnvironmentDamage)
            {
                Debug.Log($"Applying damage {damageResult.HealthDamage} HP + {damageResult.ArmorDamage} ARM " +
                          $"to destructable \"{_destructable?.name}\" at {_destructable?.transform.position}. Previous: {_health.Value.EndValue} HP, " +
                          $"{_health.Value.EndValue} ARM. Hit: {damageResult.ImpactHit.Point}", _destructable);
            }

            // Example with toughness 3: a hit of 2 leaves 1, then a second hit of 2 drops health
            // below the tolerance and triggers destruction.
            _health.Subtract(damageResult.HealthDamage);

            if (_health.Value < Tolerance)
            {
                // Checks whether the damage came from another breakable's explosion, and passes
                // that to the callback.
                bool chainedExplosion = TacUtil.GetSourceOfType<Breakable>(damageResult.Source) != null;
                _destroyAction(damageResult.DamageOrigin, damageResult.ImpactForce, damageResult.ImpactHit, chainedExplosion);
            }
        }

        public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source = null)
        {
            // Neutral for every damage type and source.
            return 1.0f;
        }
    }
}
