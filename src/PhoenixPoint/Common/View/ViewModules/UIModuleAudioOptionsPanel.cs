/*
 * Mirrors the game's AudioManager mixer levels in five sliders and a master toggle. Init finds the
 * AudioManager, loads each level into its slider, sets the toggle from the master slider and
 * subscribes to it. The public On...ValueChanged handlers write slider values back into the mixer.
 * Deinit unsubscribes and saves the levels. Init must run before any handler or Deinit, because
 * Init is what assigns _audioManager.
 */
using System;
using System.Runtime.CompilerServices;
using Base;
using Base.Audio;
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
	public class UIModuleAudioOptionsPanel : MonoBehaviour, ISubmenu
	{
		public void Init(bool setActive)
		{
			base.gameObject.SetActive(setActive);
			this.Init();
		}

		public void Show()
		{
			base.gameObject.SetActive(true);
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
		}

		public void Init()
		{
			PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
			this._audioManager = phoenixGame.GetComponent<AudioManager>();
			float masterLevel = this._audioManager.GetAudioLevel(MixerKey.Master);
			float musicLevel = this._audioManager.GetAudioLevel(MixerKey.Music);
			float sfxLevel = this._audioManager.GetAudioLevel(MixerKey.SFX);
			float environmentLevel = this._audioManager.GetAudioLevel(MixerKey.Environment);
			float uiLevel = this._audioManager.GetAudioLevel(MixerKey.UI);
			this.SetSliderValue(this.MasterSlider, masterLevel);
			this.SetSliderValue(this.MusicSlider, musicLevel);
			this.SetSliderValue(this.SoundFXSlider, sfxLevel);
			this.SetSliderValue(this.EnvironmentSoundSlider, environmentLevel);
			this.SetSliderValue(this.UISoundSlider, uiLevel);
			// Assigned before the listener is added, so showing the loaded level does not run
			// OnAudioMasterToggle; a master level of 0 shows the toggle off.
			this.MasterSound.isOn = (this.MasterSlider.value > 0f);
			this.MasterSound.onValueChanged.AddListener(new UnityAction<bool>(this.OnAudioMasterToggle));
		}

		public void Deinit()
		{
			this.MasterSound.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnAudioMasterToggle));
			this._audioManager.SaveAudioLevels();
		}

		private void OnAudioMasterToggle(bool newValue)
		{
			// Both branches change only the slider value and never call SetAudioLevel directly;
			// turning on restores the AudioManager's last master volume rather than a fixed value.
			if (newValue)
			{
				this.MasterSlider.value = this._audioManager.GetLastMasterVolumeSettingValue();
			}
			else
			{
				this.MasterSlider.value = 0f;
			}
		}

		private void SetSliderValue(Slider slider, float value)
		{
			// The range is set before the value because a Unity Slider clamps its value to min and
			// max, so levels are shown on a 0 to 1 scale.
			slider.minValue = 0f;
			slider.maxValue = 1f;
			slider.value = value;
		}

		public void OnMasterValueChanged(float value)
		{
			this._audioManager.SetAudioLevel(MixerKey.Master, value);
		}

		public void OnMusicValueChanged(float value)
		{
			this._audioManager.SetAudioLevel(MixerKey.Music, value);
		}

		public void OnSoundFXValueChanged(float value)
		{
			// One slider drives both the SFX and Voices channels; Voices has no slider of its own
			// and is not read back in Init.
			this._audioManager.SetAudioLevel(MixerKey.SFX, value);
			this._audioManager.SetAudioLevel(MixerKey.Voices, value);
		}

		public void OnEnvironmentSoundValueChanged(float value)
		{
			this._audioManager.SetAudioLevel(MixerKey.Environment, value);
		}

		public void OnUiSoundValueChanged(float value)
		{
			this._audioManager.SetAudioLevel(MixerKey.UI, value);
		}

		[LinkableUIAsset]
		public Toggle MasterSound;

		[LinkableUIAsset]
		public Slider MasterSlider;

		[LinkableUIAsset]
		public Slider MusicSlider;

		[LinkableUIAsset]
		public Slider SoundFXSlider;

		[LinkableUIAsset]
		public Slider EnvironmentSoundSlider;

		[LinkableUIAsset]
		public Slider UISoundSlider;

		private AudioManager _audioManager;
	}
}
