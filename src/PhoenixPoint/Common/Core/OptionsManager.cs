/*
 * Decides, applies and saves the game's graphics and video settings. Init picks a GPU class from
 * the platform, then waits for the options store to load and runs InitLoadedOptions, which reads
 * the saved preset index, any per-setting overrides and the screen settings, applies them to
 * Unity's QualitySettings and Screen, and raises the Initialized events. Later changes come
 * through UsePreset or the CurrentGraphicsPreset and CurrentVideoOptions setters, which raise the
 * Changed events with old and new values, apply the difference and write it back to the options
 * store. The preset list in OptionsManagerDef is indexed both by GPU class and as Unity quality
 * level.
 */
using System;
using Base.Core;
using Base.Platforms;
using Base.ShaderControls;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// Runs this component's Unity callbacks before scripts with the default order of 0.
	/// </summary>
	[DefaultExecutionOrder(-100)]
	public class OptionsManager : MonoBehaviour
	{
		public delegate void OnGraphicsSettingsChangedHandler(
			GraphicsQualityPreset oldSettings, GraphicsQualityPreset newSettings);

		public delegate void OnVideoSettingsChangedHandler(VideoOptions oldSettings, VideoOptions newSettings);

		public enum GraphicLevel
		{
			VeryLow,
			Low,
			Medium,
			High,
			VeryHigh,
			Ultra
		}

		[Serializable]
		public struct GraphicsQualityPreset
		{
			public float GraphicsDetail;

			public bool Shadows;

			public float ShadowDistance;

			public GraphicLevel TextureQuality;

			public GraphicLevel ParticleQuality;

			public bool AmbientOcclusion;

			public bool Bloom;

			public bool DepthOfField;

			public bool LensDistortion;

			public bool ScreenSpaceReflections;

			public bool ChromaticAberration;

			public ShaderQuality ShaderQuality;
		}

		[Serializable]
		public struct LanguageOption
		{
			public Sprite Icon;

			public string Key;
		}

		[Serializable]
		public struct VideoOptions
		{
			public int ScreenWidth;

			public int ScreenHeight;

			public bool VSync;

			public int SelectedDisplay;

			public FullScreenMode Mode;
		}

		public OptionsManagerDef OptionsManagerDef;
		/// <summary>
		/// Raised before _currentPreset is replaced, with the old and new presets as arguments.
		/// </summary>
		public OnGraphicsSettingsChangedHandler OnGraphicsSettingsChangedEvent;
		public Action<GraphicsQualityPreset> GraphicsSettingsInitializedEvent;
		public OnVideoSettingsChangedHandler OnVideoSettingsChangedEvent;
		public Action<VideoOptions> VideoSettingsInitializedEvent;

		private OptionsComponent _optionsComponent;
		private Platform _platform;

		private GraphicsQualityPreset _currentPreset;
		private bool _hasGraphicSettingsOverride = false;

		private VideoOptions _currentVideoOptions;

		/// <summary>
		/// Index into OptionsManagerDef.DefinedPresets that is also passed to
		/// QualitySettings.SetQualityLevel, so both lists must be in the same order.
		/// </summary>
		public int UsedPresetIndex { get; private set; }

		public GraphicsQualityPreset CurrentGraphicsPreset
		{
			get => _currentPreset;
			// Assigning routes through ChangeGraphicsQuality, so it fires the change event and
			// saves every field.
			set => ChangeGraphicsQuality(value);
		}

		public VideoOptions CurrentVideoOptions
		{
			get => _currentVideoOptions;
			set => ChangeVideoOptions(value);
		}

		public OptionsComponent OptionsComponent => _optionsComponent ?? (_optionsComponent = GetComponent<OptionsComponent>());

		/// <summary>
		/// Needs a PlatformComponent on the same GameObject; the result is cached after the first
		/// read.
		/// </summary>
		public Platform Platform => _platform ?? (_platform = GetComponent<PlatformComponent>().Platform);

		private Platform.GpuLevel PickGpuLevel()
        {
			Platform.GpuLevel gpuLevel = Platform.ClassifyGpu();

			Debug.Log("GpuLevel = " + gpuLevel);

			return gpuLevel;
		}

		public void Init()
        {

			Platform.GpuLevel gpuLevel = PickGpuLevel();

			// The enum value is used directly as a list index, so DefinedPresets needs an entry
			// for every GpuLevel, in enum order.
			_currentPreset = this.OptionsManagerDef.DefinedPresets[(int)gpuLevel].Preset;

			// Subscribing covers options that load later, and the immediate call covers options
			// already loaded. The handler stays subscribed, so a later load event runs the setup
			// again.
			OptionsComponent.OnOptionsLoaded += this.InitLoadedOptions;
			if (OptionsComponent.InitialOptionsLoaded)
			{
				this.InitLoadedOptions();
			}
		}

		private void InitLoadedOptions()
		{
			this.InitialPresetSetup();
			this.InitVideoOptions();
		}

		private void InitialPresetSetup()
		{
			//Get from serialized file by player
			this.UsedPresetIndex = OptionsComponent.Options.Get<int>(this.OptionsManagerDef.UsedPresetDropdownOption, -1);

			//If not exists then apply default graphics preset
			if (this.UsedPresetIndex < 0)
			{
				// -1 is the fallback when nothing is saved, so this branch covers first start.
				Platform.GpuLevel gpuLevel = PickGpuLevel();

				// IndexOf returns the first matching entry, which equals the GPU level unless the
				// same preset def also appears earlier in the list.
				this.UsedPresetIndex = this.OptionsManagerDef.DefinedPresets.IndexOf(this.OptionsManagerDef.DefinedPresets[(int)gpuLevel]);
				_currentPreset = this.OptionsManagerDef.DefinedPresets[this.UsedPresetIndex].Preset;
			}
			else
			{
				_currentPreset = this.OptionsManagerDef.DefinedPresets[this.UsedPresetIndex].Preset;
			}

			// Selects the Unity quality level with the same index before the individual settings
			// below adjust shadows.
			QualitySettings.SetQualityLevel(this.UsedPresetIndex);

            //HasGraphicSettingsOverride
            _hasGraphicSettingsOverride = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.HasPresetOverrides, false);
			// With the override flag saved, each field comes from its own saved value, and a
			// missing key falls back to the default given here rather than to the preset's value.
			if (_hasGraphicSettingsOverride)
			{
				this._currentPreset.GraphicsDetail = OptionsComponent.Options.Get<float>(this.OptionsManagerDef.GraphicsDetailSliderOption, 1f);
				this._currentPreset.Shadows = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.ShadowsOption, true);
				this._currentPreset.ShadowDistance = OptionsComponent.Options.Get<float>(this.OptionsManagerDef.ShadowsDistanceOption, 150f);
				this._currentPreset.TextureQuality = OptionsComponent.Options.Get<GraphicLevel>(this.OptionsManagerDef.TextureQualityOption, GraphicLevel.Ultra);
				this._currentPreset.ParticleQuality = OptionsComponent.Options.Get<GraphicLevel>(this.OptionsManagerDef.ParticleQualityOption, GraphicLevel.Ultra);
				this._currentPreset.AmbientOcclusion = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.AmbientOcclusionOption, true);
				this._currentPreset.Bloom = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.BloomOption, true);
				this._currentPreset.DepthOfField = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.DepthOfFieldOption, true);
				this._currentPreset.LensDistortion = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.LensDistortionOption, true);
				this._currentPreset.ScreenSpaceReflections = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.ScreenSpaceReflectionOption, true);
				this._currentPreset.ChromaticAberration = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.ChromaticAberrationOption, true);
				this._currentPreset.ShaderQuality = OptionsComponent.Options.Get<ShaderQuality>(this.OptionsManagerDef.ShaderQualityOption, ShaderQuality.Standard);

			}

			// Of the preset's fields, only the shadow settings are applied here; the whole preset
			// is handed out through GraphicsSettingsInitializedEvent.
			if (this._currentPreset.Shadows)
			{
				QualitySettings.shadows = ShadowQuality.All;
				QualitySettings.shadowDistance = this._currentPreset.ShadowDistance;
			}
			else
			{
				QualitySettings.shadows = ShadowQuality.Disable;
			}
			this.GraphicsSettingsInitializedEvent?.Invoke(this._currentPreset);
		}

		public void UsePreset(int presetIndex, bool hasOverrides)
		{
			// Reselecting the current index returns at once, so a different hasOverrides for that
			// same index is not saved.
			if (this.UsedPresetIndex == presetIndex)
			{
				return;
			}

			// The index and flag are saved before any values are applied, so the chosen preset is
			// kept even when hasOverrides is true and the current values stay as they are.
			QualitySettings.SetQualityLevel(presetIndex);
			this.UsedPresetIndex = presetIndex;
			this._hasGraphicSettingsOverride = hasOverrides;

			OptionsComponent.Options.Set<int>(this.OptionsManagerDef.UsedPresetDropdownOption, this.UsedPresetIndex);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.HasPresetOverrides, _hasGraphicSettingsOverride);

			if (!hasOverrides)
			{
				// With no overrides, the preset's own values are applied and saved through
				// ChangeGraphicsQuality.
				this.ChangeGraphicsQuality(((GraphicsPresetDef)this.OptionsManagerDef.DefinedPresets[presetIndex]).Preset);
			}
		}

		private void ChangeGraphicsQuality(GraphicsQualityPreset newPreset)
		{
			// Struct Equals compares all fields, so an identical preset neither fires the event
			// nor writes anything.
			if (this._currentPreset.Equals(newPreset))
			{
				return;
			}

			this.OnGraphicsSettingsChangedEvent?.Invoke(this._currentPreset, newPreset);
			this._currentPreset = newPreset;

			// Every accepted change sets the override flag and saves all fields, so the next
			// InitialPresetSetup reads these values back instead of the preset's.
			this._hasGraphicSettingsOverride = true;

			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.HasPresetOverrides, this._hasGraphicSettingsOverride);
			OptionsComponent.Options.Set<float>(this.OptionsManagerDef.GraphicsDetailSliderOption, this._currentPreset.GraphicsDetail);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.ShadowsOption, this._currentPreset.Shadows);
			OptionsComponent.Options.Set<float>(this.OptionsManagerDef.ShadowsDistanceOption, this._currentPreset.ShadowDistance);
			OptionsComponent.Options.Set<GraphicLevel>(this.OptionsManagerDef.TextureQualityOption, this._currentPreset.TextureQuality);
			OptionsComponent.Options.Set<GraphicLevel>(this.OptionsManagerDef.ParticleQualityOption, this._currentPreset.ParticleQuality);
			OptionsComponent.Options.Set<ShaderQuality>(this.OptionsManagerDef.ShaderQualityOption, this._currentPreset.ShaderQuality);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.AmbientOcclusionOption, this._currentPreset.AmbientOcclusion);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.BloomOption, this._currentPreset.Bloom);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.DepthOfFieldOption, this._currentPreset.DepthOfField);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.LensDistortionOption, this._currentPreset.LensDistortion);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.ChromaticAberrationOption, this._currentPreset.ChromaticAberration);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.ScreenSpaceReflectionOption, this._currentPreset.ScreenSpaceReflections);

			// Ultra turns texture mipmap streaming off; every lower level turns it on.
			if (this._currentPreset.TextureQuality == GraphicLevel.Ultra)
			{
				QualitySettings.streamingMipmapsActive = false;
			}
			else
			{
				QualitySettings.streamingMipmapsActive = true;
			}

			if (this._currentPreset.Shadows)
			{
				QualitySettings.shadows = ShadowQuality.All;
				QualitySettings.shadowDistance = this._currentPreset.ShadowDistance;
				return;
			}

			QualitySettings.shadows = ShadowQuality.Disable;
		}

		private void InitVideoOptions()
		{
			var currentRes = Screen.currentResolution;

			Platform.GpuLevel gpuLevel = PickGpuLevel();
			// Ultra and VeryHigh keep the desktop resolution as the default; lower classes on a
			// desktop wider than 1920 default to a resolution near 1920 wide.
			switch (gpuLevel)
            {
				case Platform.GpuLevel.Ultra:
				case Platform.GpuLevel.VeryHigh:
					//Leave unlocked
					break;
				default:
					if (currentRes.width > 1920)
					{
						int smallestDiff = Int32.MaxValue;
						int widthsSmallestId = 0;
						// Finds the narrowest listed width that is at least 1920. Example: widths
						// 1280, 1920, 2560 give differences -640, 0, 640, so the 1920 entry wins;
						// the strict < keeps the first entry among equal widths.
						for (int f = 0; f < Screen.resolutions.Length; f++)
						{
							int resolutionsDiffPositive = Screen.resolutions[f].width - 1920;

							if (resolutionsDiffPositive >= 0 && resolutionsDiffPositive < smallestDiff)
							{
								widthsSmallestId = f;
								smallestDiff = resolutionsDiffPositive;
							}
						}

						// If no listed width reaches 1920, smallestDiff stays at Int32.MaxValue
						// and the desktop resolution is kept.
						if (smallestDiff != Int32.MaxValue)
						{
							currentRes.width = Screen.resolutions[widthsSmallestId].width;
							currentRes.height = Screen.resolutions[widthsSmallestId].height;
						}
					}
					break;
			}
			


			// The computed resolution is only a default; saved width and height win when present.
			this._currentVideoOptions.ScreenWidth = OptionsComponent.Options.Get<int>(this.OptionsManagerDef.ResWidthOption, currentRes.width);
			this._currentVideoOptions.ScreenHeight = OptionsComponent.Options.Get<int>(this.OptionsManagerDef.ScreenHeightOption, currentRes.height);
			this._currentVideoOptions.Mode = OptionsComponent.Options.Get<FullScreenMode>(this.OptionsManagerDef.ScreenModeOption, this.OptionsManagerDef.DefaultVideoSettings.Mode);
			// The display index is kept in PlayerPrefs under UnitySelectMonitor, not in the
			// options store.
			this._currentVideoOptions.SelectedDisplay = PlayerPrefs.GetInt("UnitySelectMonitor", this.OptionsManagerDef.DefaultVideoSettings.SelectedDisplay);
			this._currentVideoOptions.VSync = OptionsComponent.Options.Get<bool>(this.OptionsManagerDef.VSyncOption, this.OptionsManagerDef.DefaultVideoSettings.VSync);
			// A saved size of zero or less is replaced by the computed default.
			if (this._currentVideoOptions.ScreenWidth <= 0 || this._currentVideoOptions.ScreenHeight <= 0)
			{
				this._currentVideoOptions.ScreenWidth = currentRes.width;
				this._currentVideoOptions.ScreenHeight = currentRes.height;
			}

			Screen.SetResolution(this._currentVideoOptions.ScreenWidth, this._currentVideoOptions.ScreenHeight, this._currentVideoOptions.Mode);

			// The 60 frame cap is set on every start and is not a saved option.
			Application.targetFrameRate = 60;

			// vSyncCount 1 waits for every vertical blank; 0 turns vsync off.
			QualitySettings.vSyncCount = this._currentVideoOptions.VSync ? 1 : 0;

			this.VideoSettingsInitializedEvent?.Invoke(this._currentVideoOptions);
		}

		private void ChangeVideoOptions(VideoOptions newOptions)
		{
			if (this._currentVideoOptions.Equals(newOptions))
			{
				return;
			}

			this.OnVideoSettingsChangedEvent?.Invoke(this._currentVideoOptions, newOptions);

            // The resolution is reapplied only when size, display or mode changed, so toggling
            // VSync alone does not reset the screen.
            if (this._currentVideoOptions.ScreenWidth != newOptions.ScreenWidth ||
			    this._currentVideoOptions.ScreenHeight != newOptions.ScreenHeight ||
			    this._currentVideoOptions.SelectedDisplay != newOptions.SelectedDisplay ||
			    this._currentVideoOptions.Mode != newOptions.Mode)
			{
	            // The display index is written only to PlayerPrefs, before SetResolution; the
	            // options store writes below do not include it.
	            if (this._currentVideoOptions.SelectedDisplay != newOptions.SelectedDisplay)
		            PlayerPrefs.SetInt("UnitySelectMonitor", newOptions.SelectedDisplay);

				Screen.SetResolution(newOptions.ScreenWidth, newOptions.ScreenHeight, newOptions.Mode);
			}

			if (this._currentVideoOptions.VSync != newOptions.VSync)
			{
				QualitySettings.vSyncCount = newOptions.VSync ? 1 : 0;
			}

			// Assigned only after the comparisons above, which need the old values.
			this._currentVideoOptions = newOptions;

			OptionsComponent.Options.Set<int>(this.OptionsManagerDef.ResWidthOption, this._currentVideoOptions.ScreenWidth);
			OptionsComponent.Options.Set<int>(this.OptionsManagerDef.ScreenHeightOption, this._currentVideoOptions.ScreenHeight);
			OptionsComponent.Options.Set<FullScreenMode>(this.OptionsManagerDef.ScreenModeOption, this._currentVideoOptions.Mode);
			OptionsComponent.Options.Set<bool>(this.OptionsManagerDef.VSyncOption, this._currentVideoOptions.VSync);
		}
	}
}
