/*
 * Connects a tactical actor's animation events to the eventus system, and registers the actor's
 * game object with the sound engine while the actor is in play. OnActorInitialized stores the
 * event manager and the actor, and OnActorEnteredPlay and RaiseEvent rely on both. Animation
 * events that carry a TacticalEventDef go to RaiseEvent. RaiseEvent plays an event at once, unless
 * the event is flagged for late update or belongs to a group; those events are held until
 * LateUpdate replays them with caching skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Eventus;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {

    /// <summary>
    /// A component to react and raise eventus events, for TacticalActorBase objects and above.
    /// </summary>
    public class TacActorBaseEventusComponent: DefineableBehavior, IActorLifecycleListener {
        protected EventusManager _eventus;
        protected TacticalActorBase _actor;
        //Accumulate events until LateUpdate
        private readonly Dictionary<TacticalEventOrderedGroupDef, TacticalEventDef> _eventsByGroup=new Dictionary<TacticalEventOrderedGroupDef, TacticalEventDef>();
        /// <summary>
        /// Events flagged RaiseOnLateUpdate, kept in arrival order; duplicates stay in the list and
        /// each one is played.
        /// </summary>
        private readonly List<TacticalEventDef> _lateUpdateEvents=new List<TacticalEventDef>();
        /// <summary>
        /// One builder is shared by every instance and cleared on each GetEventTransformName call,
        /// so each result becomes a string before the next call reuses it.
        /// </summary>
        private static readonly StringBuilder StringBuilder=new StringBuilder();

        public void OnActorInitialized(ActorComponent actor) {
            _eventus=GameUtl.Game().GetComponent<EventusManager>();
            _actor = (TacticalActorBase) actor;
        }

        public void OnActorEnteredPlay(ActorComponent actor) {
            // Reads _actor, so OnActorInitialized must have run before this.
            _actor.AnimEvents.AddEvent("Event", OnAnimationEvent);
            AKRESULT akresult = AkSoundEngine.RegisterGameObj(actor.transform.gameObject, _actor.name);
            if (akresult != AKRESULT.AK_Success)
            {
                Debug.LogError(string.Format("Wwise Regsigtering {0} failed with error {1}", actor.name, akresult), actor);
                return;
            }
        }

        public void OnActorExitedPlay(ActorComponent actor) {
            if (!AkSoundEngine.IsInitialized())
            {
                return;
            }
            AKRESULT akresult = AkSoundEngine.UnregisterGameObj(actor.transform.gameObject);
            if (akresult != AKRESULT.AK_Success)
            {
                Debug.LogError(string.Format("Wwise deregsigtering {0} failed with error {1}", actor, akresult));
                return;
            }
        }

        /// <summary>
        /// Return true if the event was added to some storage after processing, false if the
        /// the event was processed immediately
        /// </summary>
        protected bool CacheEventForLateUpdate(TacticalEventDef eventData) {
            // The late-update flag is checked before the group, so an event with both settings
            // goes to the late list and never competes in its group.
            if (eventData.RaiseOnLateUpdate) {
                _lateUpdateEvents.Add(eventData);
                return true;
            }
            if (eventData.EventGroup != null) {
                TacticalEventDef queuedEvent;
                if (!_eventsByGroup.TryGetValue(eventData.EventGroup, out queuedEvent)) {
                    _eventsByGroup[eventData.EventGroup] = eventData;
                } else if (eventData.EventGroup.Events.IndexOf(queuedEvent) > eventData.EventGroup.Events.IndexOf(eventData)) {
                    _eventsByGroup[eventData.EventGroup] = eventData;
                }
                // Returns true whether or not the new event replaced the queued one, so an event
                // that loses to the queued one is dropped.
                return true;
            }
            return false;
        }

        public virtual void RaiseEvent(TacticalEventDef eventData, bool onLateUpdate=false) {
            // LateUpdate passes onLateUpdate true to skip this step; without it, cached events
            // would be queued again instead of played.
            if (!onLateUpdate && CacheEventForLateUpdate(eventData)) {
                return;
            }
            var prefix = "";
            Transform eventTransform = null;
            // A wrong target setting is only logged; the method still goes on to look up the
            // transform on the source actor.
            if (eventData.TransformTarget!=TacticalTransformTarget.SourceActor) {
                Debug.LogError("Trying to raise TacActorBase event that has inadequate target transform setting for "+eventData.name, this);
            }
            if (eventData.AddPrefixSuffix) {
                // With the prefix and context suffix, Muzzle becomes EXT_MuzzleContext.
                prefix = GetEventTransformName(eventData.EventTransformName, true);
            } else {
                prefix = eventData.EventTransformName;
            }
            // Searches the addons when the actor has an addons manager; otherwise searches the
            // actor's child transforms by name.
            eventTransform = _actor.AddonsManager != null ? _actor.AddonsManager.FindTransform(prefix, false) : UnityUtil.FindTransformInChildren(_actor.transform, prefix);
            if (eventTransform==null) {
                Debug.LogError($"Could not find event transform {prefix} for event {eventData.Name} in actor {_actor.name}", _actor);
                return;
            }
            var ctx = new SimpleWorldEventContext(_actor, eventTransform);
            _eventus.PlayEventDirect(eventData, ctx);
        }

        private void OnAnimationEvent(AnimationEvent animEvent) {
            var eventDef=animEvent.objectReferenceParameter as TacticalEventDef;
            if (eventDef==null) {
                Debug.LogError(animEvent.animatorClipInfo.clip.name+" has an event '"+animEvent.stringParameter+"' with invalid event data");
                return;
            }
            
            RaiseEvent(eventDef);
        }

        private void LateUpdate() {
            // Late-update events play before grouped ones, and dictionary enumeration order does
            // not fix the order among groups.
            foreach (var eventDef in _lateUpdateEvents) {
                RaiseEvent(eventDef, true);
            }
            foreach (var eventDef in _eventsByGroup.Values) {
                RaiseEvent(eventDef, true);
            }
            _lateUpdateEvents.Clear();
            _eventsByGroup.Clear();
        }

        protected static string GetEventTransformName(string nameParam, bool contextSuffix) {
            // A name that already starts with EXT_ is returned unchanged, and the suffix is added
            // only when the prefix is: EXT_Muzzle stays EXT_Muzzle even with contextSuffix true.
            return nameParam.StartsWith("EXT_") ? nameParam : StringBuilder.Clear().Append("EXT_").Append(nameParam).Append(contextSuffix?"Context":"").ToString();
        }
    }
}
