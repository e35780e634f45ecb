/*
 * Asset that configures OptionsManager. It holds the ordered graphics presets, fallback video
 * settings, language choices, localized labels for quality levels, and the string keys under which
 * each setting is saved in the options store.
 */
using System.Collections.Generic;
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	[CreateAssetMenu(fileName = nameof(OptionsManagerDef), menuName = "Defs/Core/OptionsManagerDef")]
	[DontCreateDefaultDefInstance]
	public class OptionsManagerDef : BaseDef
	{
		[Header("Presets")]
		public List<GraphicsPresetDef> DefinedPresets;
		public GraphicsPresetDef InitialPreset;

		[Header("Video")]
		public OptionsManager.VideoOptions DefaultVideoSettings;

		[Header("Languages")]
		public List<OptionsManager.LanguageOption> Languages;


		[Header("Localizations")]
		public LocalizedTextBind VeryLowLocalization;
		public LocalizedTextBind LowLocalization;
		public LocalizedTextBind MediumLocalization;
		public LocalizedTextBind HighLocalization;
		public LocalizedTextBind VeryHighLocalization;
		public LocalizedTextBind UltraLocalization;
		public LocalizedTextBind CustomLocalization;
		public LocalizedTextBind RestartNeeded;


		[Header("graphics serialization keys")]
		public string UsedPresetDropdownOption = "Options_UsedPreset";
		public string HasPresetOverrides = "Options_HasGraphicsOverride";
		public string GraphicsDetailSliderOption = "Options_GraphicsDetail";
		public string ShadowsOption = "Options_Shadows";
		public string ShadowsDistanceOption = "Options_ShadowsDistance";
		public string TextureQualityOption = "Options_TextureQuality";
		public string ParticleQualityOption = "Options_ParticleQuality";
		public string AmbientOcclusionOption = "Options_AmbientOcclusion";
		public string BloomOption = "Options_Bloom";
		public string DepthOfFieldOption = "Options_DepthOfField";
		public string LensDistortionOption = "Options_LensDistortion";
		public string ScreenSpaceReflectionOption = "Options_ScreenSpaceReflection";
		public string ChromaticAberrationOption = "Options_ChromaticAberration";
		public string ShaderQualityOption = "Options_ShaderQuality";

		[Header("video serialization keys")]
		public string ResWidthOption = "Options_ScreenWidth";
		public string ScreenHeightOption = "Options_ScreenHeight";
		public string ScreenModeOption = "Options_ScreenMode";
		public string VSyncOption = "Options_VSync";

		[Header("new game serialization keys")]
		public string NewGameDifficultyOption = "Options_NewGameDifficultyOption";
		public string NewGameTutorialEnabledOption = "Options_NewGameTutorialEnabledOption";
		public string NewGameDisabledDLCsOption = "Options_NewGameDisabledDLCsOption";
	}
}
