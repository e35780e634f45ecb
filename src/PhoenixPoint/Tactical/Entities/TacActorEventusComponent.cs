/*
 * Extends the base event component for full tactical actors. RaiseEvent picks the event transform
 * according to the event's TransformTarget: from the equipment of the executing ability, from the
 * ability's target, or from the actor itself. It then plays the event with a context that carries
 * the source actor, the chosen actor, the transform and the last ability target. Caching and the
 * LateUpdate replay work as in the base component.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
    /// <summary>
    /// A component to react and raise eventus events, for TacticalActor objects and above.
    /// </summary>
    public class TacActorEventusComponent : TacActorBaseEventusComponent

    {
        public override void RaiseEvent(TacticalEventDef eventData, bool onLateUpdate = false)
        {
            if (!onLateUpdate && CacheEventForLateUpdate(eventData))
            {
                return;
            }
            // The cast throws if the actor is not a TacticalActor.
            TacticalActor tacticalActor = (TacticalActor)this._actor;
            var executingAbilities = this._actor.ExecutingAbilities;
            // Only the first executing ability is used; with none, the ability, its target and its
            // source are all null.
            var currentTacticalAbility = executingAbilities?.FirstOrDefault();
            var lastAbilityTarget = currentTacticalAbility?.LastAbilityTarget;
            TacticalActor actor = tacticalActor;
            if (eventData.TransformTarget == TacticalTransformTarget.TargetActor)
            {
                // Falls back to the source actor when there is no target or the target is not a
                // TacticalActor.
                actor = (lastAbilityTarget?.Actor as TacticalActor) ?? tacticalActor;
            }
            string eventName = "";
            Transform eventTransform = null;
            if (eventData.TransformTarget == TacticalTransformTarget.SourceActiveEquipment)
            {
                // Uses the ability's source when it is Equipment, otherwise the actor's selected
                // equipment.
                Equipment equipment=currentTacticalAbility?.Source as Equipment ?? tacticalActor.Equipments.SelectedEquipment;
                if (equipment == null) {
                    Debug.LogError($"Event data {eventData.name} requires active equipment transform for {this._actor.name}, but could not get it. Currently executed ability: {currentTacticalAbility}", this);
                    return;
                }
                if (eventData.AddPrefixSuffix)
                {
                    // No context suffix is added on equipment: Muzzle becomes EXT_Muzzle here but
                    // EXT_MuzzleContext on an actor.
                    eventName = GetEventTransformName(eventData.EventTransformName, false);
                }
                else
                {
                    eventName = eventData.EventTransformName;
                }
                eventTransform = equipment.FindTransform(eventName);
            }
            else
            {
                if (eventData.AddPrefixSuffix)
                {
                    eventName = GetEventTransformName(eventData.EventTransformName, true);
                }
                else
                {
                    eventName = eventData.EventTransformName;
                }
                // Covers SourceActor, TargetActor and every other target setting by searching the
                // addons of the resolved actor.
                eventTransform = actor.AddonsManager.FindTransform(eventName, false);
            }

            if (eventTransform == null)
            {
                Debug.LogError($"Could not find event transform {eventName} for event {eventData.Name} in actor {actor.name}", this._actor);
                return;
            }
            TacActorEventContext tacActorEventContext = new TacActorEventContext(tacticalActor, actor, eventTransform, lastAbilityTarget);
            this._eventus.PlayEventDirect(eventData, tacActorEventContext);
        }
    }

    [CreateAssetMenu(fileName = "TacActorEventusComponent", menuName = "Defs/Entities/TacActorEventusComponent")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class TacActorEventusComponentDef : ObjectDef {
        
    }
}
