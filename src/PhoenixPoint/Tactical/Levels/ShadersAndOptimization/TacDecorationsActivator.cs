/*
 * When a game loads, applies the graphics detail level to every DecorationSettingsComponent in the
 * scene. It then processes reflection probes if a ReflectionProbeSettings object exists.
 */
using Base;
using Base.Lighting;
using Base.Rendering.ObjectRendering;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.ShadersAndOptimization;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityTools;

namespace PhoenixPoint.Tactical.Levels.ShadersAndOptimization
{
	public class TacDecorationsActivator : CommonDecorationsActivator
	{
		protected override void OnGameLoaded(OptionsManager.GraphicsQualityPreset newSettings)
		{
			var decorations = FindObjectsOfType<DecorationSettingsComponent>();
			if (decorations != null)
				decorations.ForEach(a => a.OptimizeAndApplySettigns(newSettings.GraphicsDetail));

			FindObjectOfType<ReflectionProbeSettings>()?.ProcessReflectionProbes();
		}

		protected override void OnSettingsChanged(OptionsManager.GraphicsQualityPreset oldSettings, OptionsManager.GraphicsQualityPreset newSettings)
		{
			// Only a change in shader quality causes the settings to be applied again. Other
			// preset changes are ignored here.
			if (oldSettings.ShaderQuality == newSettings.ShaderQuality)
				return;

			OnGameLoaded(newSettings);
		}
	}
}
