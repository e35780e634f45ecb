/*
 * Plays an Eventus event positioned at this object's transform when it starts, if PlayOnStart is
 * set, and another when it is destroyed. Both use the context from the overridable
 * GenerateContext. ValidateObject checks that the events carry audio data.
 */
using Base.Core;
using Base.Eventus;
using UnityEngine;

namespace Base.Audio
{
	public class PlaySound : MonoBehaviour, IValidated
	{
		public bool PlayOnStart = true;

		public BaseEventDef AudioEvent;

		public BaseEventDef DestroyAudioEvent;

		private EventusManager GetEventusManager()
		{
			// Yields null when there is no running game.
			return GameUtl.Game()?.GetComponent<EventusManager>();
		}

		protected virtual void Start()
		{
			if (this.PlayOnStart)
			{
				this.Play();
			}
		}

		public void Play()
		{
			if (this.AudioEvent == null)
			{
				Debug.LogError(string.Concat(new string[]
				{
					"Audio event is missing on ",
					base.name,
					"!"
				}), this);
			}
			this.GetEventusManager().PlayEventDirect(this.AudioEvent, this.GenerateContext());
		}

		private void OnDestroy()
		{
			if (this.DestroyAudioEvent == null)
			{
				return;
			}
			this.GetEventusManager().PlayEventDirect(this.DestroyAudioEvent, this.GenerateContext());
		}

		/// <summary>
		/// Subclasses override this to post the events with a different context.
		/// </summary>
		protected virtual BaseEventContext GenerateContext()
		{
			return new SimpleWorldEventContext(this, base.transform);
		}

		public void ValidateObject()
		{
			// Validation stops after the first problem, so DestroyAudioEvent is not checked when
			// AudioEvent fails.
			if (this.AudioEvent && this.AudioEvent.GetEventDataHandler<AudioEventData>() == null)
			{
				Debug.LogError(string.Concat(new string[]
				{
					"No audio event data for ",
					base.name,
					" in ",
					this.AudioEvent.name
				}), this);
				return;
			}
			if (this.DestroyAudioEvent && this.DestroyAudioEvent.GetEventDataHandler<AudioEventData>() == null)
			{
				Debug.LogError(string.Concat(new string[]
				{
					"No audio event data for ",
					base.name,
					" in ",
					this.DestroyAudioEvent.name
				}), this);
			}
		}
	}
}
