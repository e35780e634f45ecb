/*
 * Names one graphics quality preset and stores its settings; OptionsManagerDef lists these in
 * DefinedPresets.
 */
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	[CreateAssetMenu(fileName = nameof(GraphicsPresetDef), menuName = "Defs/Core/GraphicsPresetDef")]
	[DontCreateDefaultDefInstance]
	public class GraphicsPresetDef : BaseDef
	{
		public LocalizedTextBind PresetName;

		public OptionsManager.GraphicsQualityPreset Preset;
	}
}
