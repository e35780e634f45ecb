/*
 * Plays voiceover audio for geoscape event screens through Wwise, posting start, stop and
 * transition events on the camera's GameObject. Setup must run first to store the view context and
 * find the AudioManager. Play decides which framing events to post from two things: whether a
 * voiceover is already playing and whether the new screen has one. It loads the narration bank on
 * the first voiced screen. EndEvent stops playback and resets state so the next Play counts as a
 * fresh start, and OnDestroy releases the object through the bank tracker.
 */
using AK.Wwise;
using Base.Audio;
using Base.Core;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.View;
using UnityEngine;
using UnityEngine.Serialization;
using Event = AK.Wwise.Event;

namespace PhoenixPoint.Geoscape.UI
{
	public class NarrationSound : MonoBehaviour
	{
		[Header("Sound Events")]
		[Tooltip("Soundbank that holds all of the events")]
		public Bank NarrationBank = null;

		[Tooltip("Sound event to be played when starting the encounter")]
		public Event OnAudioStartSoundEvent = null;

		[Tooltip("Sound event to be played when stopping the sound between encounter screens")]
		public Event OnAudioStopSoundEvent = null;

		[Tooltip("Sound event to be played when ending the encounter or between encounter screens with no voiceover")]
		public Event OnAudioTransitionSoundEvent = null;

		private AudioManager _audioManager;
		private Event _currentSoundEvent = null;

		private bool _started = false;
		private GeoscapeViewContext _context;

		public void Setup(GeoscapeViewContext context)
		{
			_context = context;
			// The manager is looked up only once it is found; if the game object or its
			// AudioManager is missing, the field stays null until a later Setup call finds it.
			if (_audioManager == null)
			{
				GameObject game = GameUtl.Game();
				if (game == null)
					return;
				AudioManager audioManager = game.GetComponent<AudioManager>();
				if (audioManager == null)
					return;
				_audioManager = audioManager;
			}
		}

		private void LoadSoundBank()
		{
			if (NarrationBank == null || !NarrationBank.IsValid())
				return;
			_audioManager.WwiseBanksEventsTracker.RegisterBankForLoad(NarrationBank, gameObject, null);
		}

		private void UnloadSoundBank()
		{
			if (NarrationBank == null || !NarrationBank.IsValid())
				return;
			if (_audioManager != null && _audioManager.WwiseBanksEventsTracker.IsBankLoaded(NarrationBank))
				_audioManager.WwiseBanksEventsTracker.OnSoundObjectDestroyed(gameObject);
		}

		public void EndEvent()
		{
			Stop();
			if (_audioManager != null && _audioManager.WwiseBanksEventsTracker.IsBankLoaded(NarrationBank) && OnAudioTransitionSoundEvent.IsValid())
				OnAudioTransitionSoundEvent.Post(_context.CameraDirector.Camera.gameObject);
			// Clearing both flags lets the next voiced screen post the start event again.
			_started = false;
			_currentSoundEvent = null;
		}

		public void Stop()
		{
			if (NarrationBank == null || !NarrationBank.IsValid())
				return;

			if (_audioManager != null && this._audioManager.WwiseBanksEventsTracker.IsBankLoaded(NarrationBank))
				OnAudioStopSoundEvent.Post(_context.CameraDirector.Camera.gameObject);
		}

		private void OnDestroy()
		{
			if (NarrationBank == null || !NarrationBank.IsValid() || _audioManager == null)
				return;
			_audioManager.WwiseBanksEventsTracker.OnSoundObjectDestroyed(gameObject);
		}

		public void Play(IGeoEventSoundProvider soundData = null)
		{
			if (NarrationBank == null || !NarrationBank.IsValid())
				return;

			Event voiceover = soundData != null ? soundData.VoiceoverAudioEvent : null;
			// Returns false when nothing is playing and the new screen has no voiceover; Play then
			// leaves all state unchanged.
			if (!this.HandlePreviousEventTransition(voiceover))
				return;

			bool noVoiceover = voiceover == null || !voiceover.IsValid();
			// A silent screen clears the current event, while _started stays true so the start cue
			// is not repeated within the encounter.
			_currentSoundEvent = noVoiceover ? null : voiceover;
			if (!noVoiceover)
				_currentSoundEvent.Post(_context.CameraDirector.Camera.gameObject);
			_started = true;
		}

		private bool HandlePreviousEventTransition(Event voiceover)
		{
			bool noVoiceover = voiceover == null || !voiceover.IsValid();

			// If nothing is playing and a voiced screen arrives, the bank is loaded if needed and
			// the start cue is posted once per encounter. If something is playing and the screen
			// is silent, the transition cue is posted. If something is playing and the screen is
			// voiced, the old voiceover is stopped first.
			if (_currentSoundEvent == null)
			{
				if (noVoiceover)
					return false;
				if (!_audioManager.WwiseBanksEventsTracker.IsBankLoaded(NarrationBank))
					LoadSoundBank();

				if (!_started && OnAudioStartSoundEvent.IsValid())
					OnAudioStartSoundEvent.Post(_context.CameraDirector.Camera.gameObject);
			}
			else if (noVoiceover)
			{
				if (OnAudioTransitionSoundEvent.IsValid())
					OnAudioTransitionSoundEvent.Post(_context.CameraDirector.Camera.gameObject);
			}
			else
				Stop();

			return true;
		}
	}
}
