/*
 * Lets a tactical actor damage destructible scenery as it moves. At initialisation it works out,
 * from the actor's agent radius, which physics layers the actor may destroy. When enabled it
 * listens to the actor's move event and casts the box, capsule or sphere from its definition at
 * the new position. It then damages each hit destructible object in proportion to how far the
 * actor moved, and raises DamageableDemolitionEvent with the IDamageable components found.
 * SetEnabled does nothing while the layer mask is zero, so the layers must be computed before
 * enabling can take effect.
 */
using Base;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Base.Utils.Maths;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;

namespace PhoenixPoint.Tactical.Entities
{
    public class TacticalDemolitionComponent : DefineableBehavior, IActorLifecycleListener
    {
        private static readonly Color WidgetColor = new Color(0f, 0.5f, 0.2f);

        public TacticalDemolitionComponentDef TacticalDemolitionComponentDef => this.Def<TacticalDemolitionComponentDef>();

        public TacticalActor TacticalActor { get; private set; }
        public TacticalNavigationComponent ActorNav => TacticalActor.TacticalNav;
        /// <summary>
        /// Falls back to 0 when the actor has no navigation component.
        /// </summary>
        public float AgentRadius => ActorNav?.AgentNavSettings.AgentRadius ?? 0f;
        /// <summary>
        /// Stays at zero until UpdateDestructionLayers runs.
        /// </summary>
        public LayerMask DestructibleLayers { get; protected set; } = (LayerMask)0; // 0 = none
        public bool IsEnabled { get; private set; }
        public delegate void DemolitionEventHandler(IEnumerable<IDamageable> damageables);
        public event DemolitionEventHandler DamageableDemolitionEvent;
        protected PhysicsCast _destroyCast = new PhysicsCast();

        public virtual void OnActorEnteredPlay(ActorComponent actor)
        {
            // Only AlwaysEnabled definitions hook up on entering play. They run one pass at once
            // with the current position passed as both the old and new position, so the movement
            // used for damage is zero.
            if (TacticalDemolitionComponentDef.AlwaysEnabled)
            {
                SetEnabled(true);
                Debug.Log($"TacticalDemolitionComponent: {actor} enters play.", actor);
                ActorMoved(actor, actor.transform.position, Quaternion.identity);
            }
        }
        public virtual void OnActorExitedPlay(ActorComponent actor) => SetEnabled(false);
        public void SetEnabled(bool enabled)
        {
            // Returns early when nothing is destructible or the state would not change, which
            // keeps ActorMoved from being subscribed twice.
            if (DestructibleLayers == 0 || IsEnabled == enabled) return;
            if (enabled) TacticalActor.ActorMovedEvent += ActorMoved;
            else TacticalActor.ActorMovedEvent -= ActorMoved;
            IsEnabled = enabled;
        }
        public void OnActorInitialized(ActorComponent actor)
        {
            TacticalActor = actor as TacticalActor;
            if (TacticalActor == null)
            {
                Debug.LogError(actor.name + " has a Demolition Body attached, but is not a Tactical Actor. It will not work.");
                return;
            }
            UpdateDestructionLayers();
        }

        public virtual void UpdateDestructionLayers(bool includeOwnLayers = false, params UnityLayer[] additionalLayers)
        {
            DestructibleLayers = (LayerMask)0;

            Func<float, float, bool> comparer;
            // With includeOwnLayers, agents whose radius is equal within 0.1 also count, so their
            // walkable layers become destructible too; otherwise only strictly smaller agents
            // count.
            if (includeOwnLayers) comparer = (a, b) => a.GreaterThanOrEqualTo(b, 0.1f);
            else comparer = (a, b) => a > b;

            foreach (var walkabilityData in TacticalActor.Map.AgentWalkability)
            {
                // Entries are applied in order, so a later entry can undo an earlier one. Example:
                // with radius 0.5, an entry of radius 0.3 walking layers A and B sets A|B, then an
                // entry of radius 0.8 walking B clears it, which leaves only A.
                if (comparer(AgentRadius, walkabilityData.AgentNavSettings.AgentRadius)) DestructibleLayers |= walkabilityData.WalkableLayers;
                else DestructibleLayers &= ~walkabilityData.WalkableLayers; // Actor should not be able to destroy objects on layers walked by actors that are not smaller
            }
            // The Objects layer is always destructible, even if the loop cleared it.
            DestructibleLayers |= UnityLayers.Objects;

            // Extra layers are added last, so the walkability rules above cannot remove them.
            foreach (var layer in additionalLayers)
            {
                DestructibleLayers |= layer;
            }
        }
        /// <summary>
        /// Public entry that runs one pass on demand with a caller-chosen previous position and
        /// rotation.
        /// </summary>
        public void TriggerActorMoved(ActorComponent actor, Vector3 prevPos, Quaternion prevRot) => ActorMoved(actor, prevPos, prevRot);
        private void ActorMoved(ActorComponent actor, Vector3 prevPos, Quaternion prevRot)
        {
            // One cast object is reused across moves, so its mask and filter are set again on
            // every call. Colliders under this component's own transform are ignored.
            _destroyCast.LayerMask = DestructibleLayers;
            _destroyCast.FilterPredicate = TacticalMap.IgnoreChildrenOf(transform);
            _destroyCast.SingleResult = false;
            var center = Vector3.zero;

            // Shape offsets are added to the actor position without rotation; only the box is
            // turned by actor.Rot.
            switch (TacticalDemolitionComponentDef.DemolitionBodyShape)
            {
                case TacticalDemolitionComponentDef.DemolitionShape.Rectangle:
                    center = actor.Pos + TacticalDemolitionComponentDef.RectangleCenter;
                    _destroyCast.Box = Box.FromCenterExtents(center, TacticalDemolitionComponentDef.RectangleSize / 2f, actor.Rot);
                    break;
                case TacticalDemolitionComponentDef.DemolitionShape.Capsule:
                    var capsuleStart = actor.Pos + TacticalDemolitionComponentDef.CapsuleStart;
                    var capsuleEnd = actor.Pos + TacticalDemolitionComponentDef.CapsuleEnd;
                    center = (capsuleStart + capsuleEnd) * 0.5f;
                    _destroyCast.Capsule = new Capsule(capsuleStart, capsuleEnd, TacticalDemolitionComponentDef.CapsuleRadius);
                    break;
                case TacticalDemolitionComponentDef.DemolitionShape.Sphere:
                    center = actor.Pos + TacticalDemolitionComponentDef.SphereCenter;
                    _destroyCast.Sphere = new Sphere(center, TacticalDemolitionComponentDef.SphereRadius);
                    break;
                // An unknown shape logs an error and leaves center at the origin.
                default:
                    Debug.LogError("TacticalDemolitionComponent: Wrong demolition shape.");
                    break;
            }

            {
                if (_destroyCast.CastAndReset())
                {
                    AffectCollisionCastResults(actor, prevPos, center);

                    // Pass to view so it can handle the visuals
                    var damageables = _destroyCast.Results.Select(result =>
                    {
                        var collider = result.Collider;
                        // Character colliders search up the whole parent chain for an IDamageable;
                        // other colliders check themselves and then only their direct parent.
                        if (collider.gameObject.layer == UnityLayers.Characters.Index)
                        {
                            return collider.GetComponentInParent<IDamageable>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
                        }

                        var damageable = collider.GetComponent<IDamageable>();
                        if (damageable == null)
                        {
                            damageable = collider.transform.parent?.GetComponent<IDamageable>();
                        }

                        return damageable;
                    });

                    OnDamageableDemolition(damageables);
                }
            }
        }

        /// <summary>
        /// Gathers each distinct IDamagableObject on a hit collider or its direct parent, then
        /// damages each one once.
        /// </summary>
        protected virtual void AffectCollisionCastResults(ActorComponent actor, Vector3 prevPos, Vector3 center)
        {
            HashSet<IDamagableObject> affected = new HashSet<IDamagableObject>();
            foreach (CastResult result in _destroyCast.Results)
            {
                var destructible = result.Collider.GetComponent<IDamagableObject>();
                if (destructible == null)
                {
                    destructible = result.Collider.transform.parent?.GetComponent<IDamagableObject>();
                    if(destructible == null)
                    {
                        continue;
                    }
                }
                affected.Add(destructible);
            }
            foreach(var aff in affected)
            {
                var movementVector = actor.Pos - prevPos;
                var distanceMoved = movementVector.magnitude;
                // The impact point is the shape center pushed AgentRadius along the direction of
                // movement, with radius 1.25 × AgentRadius and force equal to distance ×
                // DemolitionForce. Moving 2 units along +x with AgentRadius 0.5 and force 10 hits
                // center + (0.5,0,0) with radius 0.625 and force 20. With no movement, the point
                // is the center itself and the force is 0.
                aff.ApplyDamage(center + (distanceMoved > 0.00001f 
                    ? movementVector / distanceMoved * AgentRadius 
                    : Vector3.zero), AgentRadius * 1.25f, distanceMoved * TacticalDemolitionComponentDef.DemolitionForce);
            }
        }

        /// <summary>
        /// Null results from the lookups are filtered out before subscribers see them.
        /// </summary>
        protected void OnDamageableDemolition(IEnumerable<IDamageable> damageables) => DamageableDemolitionEvent?.Invoke(damageables.Where(damageable => damageable != null));
    }
}
