/*
 * A destructible level object that switches off when hit instead of breaking apart. Every damage
 * path ends in Explode, which hides the renderers, disables colliders, lights and any nav mesh
 * link, asks the tactical map to update the area it covered, and plays the material's breaking
 * event. The material is the override if set, else the breakable material of the TacObjectDef. A
 * single damage receiver at the collider's centre is made on first request and returned for every
 * hit, sphere or bounds query.
 */
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Eventus;
using Base.Levels;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using UnityEngine.AI;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    public class Swappables : DestructableBase
    {
        public BreakableMaterialDef OverrideMaterialDef;

        private DestructableDamageReceiver _damageReceiver;

        private BreakableMaterialDef MaterialDef
        {
            get
            {
                // The override wins; with neither set the result is null and damage is ignored.
                return OverrideMaterialDef ?? TacObjectDef?.BreakableMaterial;
            }
        }

        private void Explode(Vector3 position, float magnitude)
        {
            BreakableMaterialDef def = MaterialDef;
            if (!def)
                return;

            Collider col = GetComponent<Collider>();
            // A disabled collider means the object has already exploded, so later hits do nothing.
            // A Collider on this same object is required.
            if (!col.enabled)
                return;

            foreach (Renderer child in GetComponentsInChildren<Renderer>())
                child.enabled = false;

            // Read before the colliders are switched off, because a disabled collider reports
            // empty bounds.
            Bounds bounds = col.bounds;

            foreach (Collider child in GetComponentsInChildren<Collider>())
                child.enabled = false;

            foreach (Light light in GetComponentsInChildren<Light>())
                light.enabled = false;

            NavMeshLink navMeshLink = GetComponent<NavMeshLink>();
            if (navMeshLink != null)
                navMeshLink.enabled = false;

            // Updates the covered area so the map no longer treats the hidden object as present.
            GameUtl.LevelOf(gameObject).GetComponent<TacticalMap>()
                .RequestMapUpdate(new TacticalMap.MapUpdateRequest(bounds, "Swappables " + name + " updating."));

            if (def.BreakingEvent != null)
            {
                TacImpactEventContext tacImpactEventContext = new TacImpactEventContext(gameObject, transform, transform.position);
                GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(def.BreakingEvent, tacImpactEventContext);
            }
        }

        /// <summary>
        /// Needs no setup and nothing restored from a save.
        /// </summary>
        public override void Init()
        {
        }

        public override void InitializeToSerializedState()
        {
        }

        public override void ApplyDamage(Vector3 origin, Vector3 direction, float force)
        {
            Explode(origin, force);
        }

        public override void ApplyDamage(Vector3 origin, float radius, float force)
        {
            Explode(origin, force);
        }

        private void CreateDamageReceiverIfNeeded()
        {
            if (_damageReceiver == null)
            {
                // The receiver is anchored on a "center" child moved to the collider's bounds
                // centre.
                Transform transform = UnityUtil.FindOrCreateTransform(gameObject, "center");
                transform.position = GetComponent<Collider>().bounds.center;
                DestructableDamageReceiver.DestroyHandler destroyHandler = delegate (Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, bool chainedDestroy)
                {
                    // The impact force's magnitude is passed as the explosion force; the hit and
                    // chained flag are not used.
                    Explode(damageOrigin, impactForce.magnitude);
                };

                _damageReceiver = new DestructableDamageReceiver(this, transform, destroyHandler);
            }
        }

        public override IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
        {
            CreateDamageReceiverIfNeeded();
            return _damageReceiver;
        }

        public override IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
        {
            // Because this is an iterator, the receiver is only made when enumeration starts, not
            // when the method is called.
            CreateDamageReceiverIfNeeded();
            yield return _damageReceiver;
        }

        public override IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
        {
            CreateDamageReceiverIfNeeded();
            yield return _damageReceiver;
        }

        public override void RegisterNearbyDecor(Renderer r, Bounds testBounds)
        {
            // Logs an error on each call and registers nothing.
            Debug.LogError("Swappables: Doing nothing.");
        }
    }
}
