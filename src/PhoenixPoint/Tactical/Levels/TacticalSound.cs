/*
 * Drives tactical audio. After base init it hooks level events to post Wwise stingers for matching
 * abilities and an event for overwatch. It also sets a day or night ambient state from the map
 * plot's tags. Every frame it maps the camera's height over the map to a global RTPC value.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
	public class TacticalSound : GamestateSound
	{
		public TacticalSoundDef TacticalSoundDef
		{
			get
			{
				return this.SoundDef as TacticalSoundDef;
			}
		}

		public override IEnumerator<NextUpdate> Init()
		{
			// Base initialization finishes before the level events are hooked.
			yield return Timing.Current.Call(base.Init(), null);
			this._view = base.GetComponent<TacticalView>();
			this._level = base.GetComponent<TacticalLevelController>();
			this._level.AbilityActivatingEvent += this.OnAbilityActivating;
			this._level.OverwatchExecutedEvent += this.OnOverwatchActivating;
			// Overwatch execution and overwatch finish both post the same event.
			this._level.OverwatchFinishedEvent += this.OnOverwatchActivating;
			MapPlot map = MapPlot.FindInScene();
			if (map != null)
			{
				// A "night" tag selects the night state and nothing else. If the night state is
				// invalid, the day state is not used instead.
				if (map.MapPlotDef.GetEffectiveTags(map.PlotGeneration).Any((string t) => t == "night"))
				{
					if (this.TacticalSoundDef.NightAmbientState.IsValid())
					{
						AkSoundEngine.SetState(this.TacticalSoundDef.NightAmbientState.GroupId, this.TacticalSoundDef.NightAmbientState.Id);
						yield break;
					}
				}
				else if (this.TacticalSoundDef.DayAmbientState.IsValid())
				{
					AkSoundEngine.SetState(this.TacticalSoundDef.DayAmbientState.GroupId, this.TacticalSoundDef.DayAmbientState.Id);
				}
			}
			yield break;
		}

		private void Update()
		{
			this.UpdateCamHeight();
		}

		private void HighStinger()
		{
			if (this.TacticalSoundDef.OnHighStingerEvent.IsValid())
			{
				this.TacticalSoundDef.OnHighStingerEvent.Post(base.transform.gameObject);
			}
		}

		private void LowStinger()
		{
			if (this.TacticalSoundDef.OnLowStingerEvent.IsValid())
			{
				this.TacticalSoundDef.OnLowStingerEvent.Post(base.transform.gameObject);
			}
		}

		private void OnAbilityActivating(TacticalAbility ability, object parameter)
		{
			System.Type type = ability.TacticalAbilityDef.GetType();
			// A configured def matches when its type equals or is a base of the activating ability
			// def's type. One ability can fire both stingers.
			if (this.TacticalSoundDef.AggroAbilities.Any((TacticalAbilityDef a) => a.GetType().IsAssignableFrom(type)))
			{
				this.HighStinger();
			}
			if (this.TacticalSoundDef.LowStingerAbilities.Any((TacticalAbilityDef a) => a.GetType().IsAssignableFrom(type)))
			{
				this.LowStinger();
			}
		}

		private void OnOverwatchActivating(TacticalAbilityTarget overwatchTarget, GameObject overwatchActor)
		{
			if (this.TacticalSoundDef.OnOverwatchEvent.IsValid())
			{
				this.TacticalSoundDef.OnOverwatchEvent.Post(overwatchActor);
			}
		}

		private void UpdateCamHeight()
		{
			// After the first configuration error, updates stop for the rest of this component's
			// life.
			if (this._cameraHeightError)
			{
				return;
			}
			if (this.TacticalSoundDef?.CameraHeightParamater == null)
			{
				return;
			}
			if (!this.TacticalSoundDef.CameraHeightParamater.IsValid())
			{
				return;
			}
			Camera cam = Camera.main;
			if (cam == null)
			{
				return;
			}
			TacticalLevelController level = this._level;
			if (level?.Map?.Bounds == null)
			{
				return;
			}
			float camHeight = cam.transform.position.y;
			Bounds bounds = this._level.Map.Bounds;
			float mapMin = bounds.min.y;
			// The map top is padded by 30 units. With bounds y 0..10 the range is 0..40, so a
			// camera at y 20 gives fraction 0.5 and, with the default 0..100, sends 50. The
			// fraction is not clamped, so a camera above the padded top sends more than
			// CamMaxHeight.
			float mapMax = bounds.max.y + 30f;
			float mapHeight = mapMax - mapMin;
            float camToMin = camHeight - mapMin;
            float fraction = 0f;
			// A zero range logs once and sets the error flag; this frame still sends CamMinHeight.
			if (mapHeight != 0f)
			{
				fraction = camToMin / mapHeight;
			}
			else if (!this._cameraHeightError)
			{
				Debug.LogError("map has no valid bounds - min and max y are the same!");
				this._cameraHeightError = true;
			}
			float soundDiff = this.TacticalSoundDef.CamMaxHeight - this.TacticalSoundDef.CamMinHeight;
			float soundCamHeight = this.TacticalSoundDef.CamMinHeight;
			// With equal min and max, the value stays at CamMinHeight.
			if (soundDiff != 0f)
			{
				soundCamHeight += fraction * soundDiff;
			}
			else if (!this._cameraHeightError)
			{
				Debug.LogError("sound def has invalid min and max camera heights!", this.TacticalSoundDef);
				this._cameraHeightError = true;
			}
			this.TacticalSoundDef.CameraHeightParamater.SetGlobalValue(soundCamHeight);
		}

		private TacticalLevelController _level;

		private TacticalView _view;

		private bool _cameraHeightError;
	}
}
