/*
 * Answers where an actor can stand, using its navigation component's areas and agent settings, its
 * layer and a capsule from the def. OnActorInitialized must run first, since it supplies the
 * actor, the navigation component and the layer mask.
 */
using Base.Defs;
using Base.Levels;
using Base.Utils.Maths;
using JetBrains.Annotations;
using UnityEngine;

namespace Base.Entities
{
    public class PerceptionComponent : DefineableBehavior, IActorLifecycleListener
    {
        [UsedImplicitly] [System.NonSerialized]
        public LayerMask ActorLayerMask;
        public ActorComponent Actor;
        public NavMeshNavigationComponent Navigation;
        public PerceptionComponentDef PerceptionComponentDef => this.Def<PerceptionComponentDef>();

        public BaseMap BaseMap => Actor.BaseMap;

        private System.Func<CastResult, bool> _ignoreSelfFilter;

        /// <summary>
        /// Built from the BaseMap on first use and reused after that.
        /// </summary>
        public System.Func<CastResult, bool> IgnoreSelfFilter => _ignoreSelfFilter ?? (_ignoreSelfFilter = BaseMap.IgnoreActors(Actor));
        
        public virtual void OnActorInitialized(ActorComponent actor)
        {
            Navigation = actor.GetComponent<NavMeshNavigationComponent>();
            // A single-bit mask of the actor's layer; e.g. layer 8 gives 256.
            ActorLayerMask = 1 << actor.gameObject.layer;
            Actor = actor;
        }

        public virtual void OnActorEnteredPlay(ActorComponent actor)
        {
        }

        public virtual void OnActorExitedPlay(ActorComponent actor)
        {
        }

        public object GetCastShape()
        {
            return GetCapsuleLocal();
        }

        public bool CanStandAt(Vector3 position, Levels.Nav.NavAreas? extraNavAreas = null)
        {
            // Extra areas are OR-ed onto the navigation component's own areas for this check only;
            // the zero distance and the actor are passed through to the map.
            if (Navigation.NavMeshMap.CanStandAt(position, extraNavAreas != null ? Navigation.NavAreas | extraNavAreas.Value : Navigation.NavAreas, Navigation.AgentNavSettings, 0, GetCastShape(), ActorLayerMask, Actor))
            {
                return true;
            }

            return false;
        }

        public Capsule GetCapsuleLocal()
        {
            return PerceptionComponentDef.GetCapsule();
        }
    }
}
