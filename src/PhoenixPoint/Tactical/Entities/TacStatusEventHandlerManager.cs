/*
 * Applies every status listed in a StatusEventData to the actor of the event's context. The
 * status's source is that same actor. The handler is registered on Awake and unregistered on
 * OnDestroy.
 */
using Base.Core;
using Base.Eventus;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    public class TacStatusEventHandlerManager : MonoBehaviour
    {
        private void Awake()
        {
            GameUtl.GameComponent<EventusManager>().RegisterHandler(typeof(StatusEventData), new EventusManager.EventusHandler(OnPlayEvent));
        }


        private void OnDestroy()
        {
            GameUtl.GameComponent<EventusManager>()?.UnregisterHandler(typeof(StatusEventData), new EventusManager.EventusHandler(OnPlayEvent));
        }


        protected void OnPlayEvent(BaseEventData eventData, BaseEventContext context)
        {
            StatusEventData data = (StatusEventData)eventData;
            // The cast throws for contexts that are not TacActorEventContext. An empty StatusDefs
            // list applies nothing.
            TacActorEventContext tacActorEventContext = (TacActorEventContext)context;
            foreach (StatusDef statusDef in data.StatusDefs)
            {
                tacActorEventContext.Actor.Status.ApplyStatus(statusDef, tacActorEventContext.Actor, null);
            }
        }
    }
}
