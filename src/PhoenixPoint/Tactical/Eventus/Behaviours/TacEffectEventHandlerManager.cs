/*
 * Applies effects from the event system. Awake registers for EffectEventData with the
 * EventusManager and OnDestroy unregisters. Each event builds one target from the context's target
 * transform and position, with the actor as a parameter. Every listed effect def is applied to
 * that target with the sender as source, skipping null entries with an error.
 */
using Base.Core;
using Base.Defs;
using Base.Eventus;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Behaviours
{
	public class TacEffectEventHandlerManager : MonoBehaviour
	{
		#region Handlers

		private void Awake()
		{
			GameUtl.GameComponent<EventusManager>().RegisterHandler(typeof(EffectEventData), OnPlayEvent);
		}

		private void OnDestroy()
		{
			GameUtl.GameComponent<EventusManager>()?.UnregisterHandler(typeof(EffectEventData), OnPlayEvent);
		}

		#endregion

		protected void OnPlayEvent(BaseEventData eventData, BaseEventContext context)
		{
			var eventDataTyped = (EffectEventData)eventData;
			var contextTyped = (TacActorEventContext)context;

			// The context must carry a target transform, since its GameObject is read here; one
			// target is shared by all effects of the event.
			var target = new EffectTarget
			{
				GameObject = contextTyped.TargetTransform.gameObject,
				Position = contextTyped.TargetPosition,
				Param = contextTyped.Actor
			};

			foreach (EffectDef effectDef in eventDataTyped.EffectDefs)
			{
				if (effectDef == null)
				{
					Debug.LogError("Missing effect specified for event " + eventDataTyped.EventDef.name, eventDataTyped.EventDef);
					continue;
				}

				// Effects are instantiated from the game's def repository; a null entry is skipped
				// so the remaining effects still apply.
				Effect.Apply(GameUtl.GameComponent<DefRepository>(), effectDef, target, contextTyped.Sender);
			}
		}
	}
}
