/*
 * Plays camera events from the event system. Awake registers for CameraEventData with the
 * EventusManager and OnDestroy unregisters, tolerating a manager that is already gone. Each event
 * builds hint parameters, picks an actor from the sender or the context actor and, when asked, a
 * target from the ability target. The hint then goes to the context actor's camera director; if a
 * required actor or target is missing, it logs and stops.
 */
using Base.Cameras;
using Base.Core;
using Base.Eventus;
using Base.Utils;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Behaviours
{
	public class TacCameraEventHandlerManager : MonoBehaviour
	{
		#region Handlers
		private void Awake()
		{
			GameUtl.GameComponent<EventusManager>().RegisterHandler(typeof(CameraEventData), OnPlayEvent);
		}

		private void OnDestroy()
		{
			GameUtl.GameComponent<EventusManager>()?.UnregisterHandler(typeof(CameraEventData), OnPlayEvent);
		}
		#endregion

		/// <summary>
		/// The casts throw unless the event carries CameraEventData with a TacActorEventContext.
		/// </summary>
		protected void OnPlayEvent(BaseEventData eventData, BaseEventContext context)
		{
			var eventDataTyped = (CameraEventData)eventData;
			var contextTyped = (TacActorEventContext)context;

			var hintParams = new TacAnimationEventCamDirectorParams()
			{
				Unmanaged = eventDataTyped.UnmanagedHint,
				AnimationEventID = eventDataTyped.AnimationEventID
			};

			if (eventDataTyped.ActorParam == CameraActorParam.None)
			{
			}
			else if (eventDataTyped.ActorParam == CameraActorParam.SourceActor)
			{
				// The sender must be a TacticalActor for this cast to succeed.
				hintParams.Actor = (TacticalActor)contextTyped.Sender;
			}
			else if (eventDataTyped.ActorParam == CameraActorParam.TargetActor)
			{
				hintParams.Actor = contextTyped.Actor;

				if (hintParams.Actor == null)
				{
					string actorName = contextTyped.Actor != null ? contextTyped.Actor.name : "null";
					Debug.LogError($"Event '{eventDataTyped.EventDef.Name}' requires target actor hint param, but the target actor is null. Actor {actorName}.", contextTyped.Actor);
					return;
				}
			}

			if (eventDataTyped.AbilityTargetParam == CameraAbilityTargetParam.AbilityTarget)
			{
				if (contextTyped.AbilityTarget == null)
				{
					Debug.LogError($"Event '{eventDataTyped.EventDef.Name}' requires ability target hint param, but the ability target is null. Actor {contextTyped.Actor.name}.", contextTyped.Actor);
					return;
				}

				// A target without a GameObject yields a null transform rather than aborting.
				hintParams.Target = contextTyped.AbilityTarget.GameObject?.transform;
			}

			// The hint is always issued through the context actor's director, whichever actor the
			// parameters name.
			contextTyped.Actor.CameraDirector.Hint(eventDataTyped.Hint, hintParams);
		}
	}
}
