/*
 * Maps the graphics preset's shader quality onto the global low-quality shader keyword. Init must
 * run first. It caches the OptionsManager from the same GameObject in a static field and
 * subscribes to that manager's settings events. From then on, the keyword is set when the settings
 * initialize, when a settings change alters shader quality, and whenever a level enters Loading.
 */
using Base.Levels;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace Base.ShaderControls;

public class ShaderQualityController : MonoBehaviour, ILevelStateListener
{
	/// <summary>
	/// Assigned only by Init, so LoadSettings and the level-state path rely on Init having run.
	/// </summary>
	private static OptionsManager _optionsManager;

	public int LevelListenerPriority => -1;

	public void Init()
	{
		_optionsManager = GetComponent<OptionsManager>();
		_optionsManager.OnGraphicsSettingsChangedEvent += OnGraphicsOptionsChanged;
		_optionsManager.GraphicsSettingsInitializedEvent += OnGraphicsOptionsInitialized;
	}

	public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
	{
		if (newState == Level.State.Loading)
		{
			LoadSettings();
		}
	}

	public static bool IsLowSettingsEnabled => Shader.IsKeywordEnabled(ShadersInfo.LOW_QUALITY_KEYWORD);

	public static void LoadSettings()
	{
		SetQuality(_optionsManager.CurrentGraphicsPreset.ShaderQuality);
	}

	/// <summary>
	/// Values other than High and Low leave the keyword as it is.
	/// </summary>
	public static void SetQuality(ShaderQuality shaderQuality)
	{
		switch (shaderQuality)
		{
		case ShaderQuality.High:
			Shader.DisableKeyword(ShadersInfo.LOW_QUALITY_KEYWORD);
			break;
		case ShaderQuality.Low:
			Shader.EnableKeyword(ShadersInfo.LOW_QUALITY_KEYWORD);
			break;
		}
	}

	private void OnGraphicsOptionsChanged(OptionsManager.GraphicsQualityPreset oldSettings, OptionsManager.GraphicsQualityPreset newSettings)
	{
		if (oldSettings.ShaderQuality != newSettings.ShaderQuality)
		{
			SetQuality(newSettings.ShaderQuality);
		}
	}

	private void OnGraphicsOptionsInitialized(OptionsManager.GraphicsQualityPreset newSettings)
	{
		SetQuality(newSettings.ShaderQuality);
	}
}
