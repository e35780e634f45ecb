/*
 * Keeps a screen-sized render texture bound to the global shader property "_DarknessMask", along
 * with a hidden child camera that renders into it. Setup runs when the level moves out of the
 * Loaded state, and again whenever the video options change screen width or height. Teardown runs
 * when the level starts Unloading and when the component is destroyed. InitializeDarkness first
 * disposes everything it created before, so repeated calls replace the texture, camera and event
 * subscription instead of stacking them. Outside play mode no texture is allocated.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Levels;
using Base.UI;
using PhoenixPoint.Common.Core;
using SETUtil;

namespace PhoenixPoint.Tactical
{
	/// <summary>
	/// This class is responsible for managing a texture as a global shader variable for darkness mask production.
	/// </summary>
	[ExecuteAlways]
	public class DarknessTextureController : MonoBehaviour, ILevelStateListener
	{
		/// <summary>
		/// Integer divisor for the mask resolution: 1 gives full screen size, while 2 on a
		/// 1920x1080 screen would give 960x540.
		/// </summary>
		private const int MASK_RES_DOWNSCALE = 1;

		/// <summary>
		/// Resolved once, so the global texture binding needs no string lookup per call.
		/// </summary>
		private static readonly int _darknessMaskProperty = Shader.PropertyToID("_DarknessMask");
		
		private DarknessMaskCamera _darknessMaskCamera;
		private RenderTexture _darknessMask;

		/// <summary>
		/// Returns layer of the mist gameobject project settings.
		/// </summary>
		public static int MistLayer => LayerMask.NameToLayer("Mist");

		public int LevelListenerPriority => 0;

		public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
		{
			// Triggers on any transition out of Loaded, whatever the new state is.
			if (prevState == Level.State.Loaded)
			{
				this.InitializeDarkness();
			}
			else if (newState == Level.State.Unloading)
			{
				this.DisposeRuntimeResources();
			}
		}

		void OnDestroy()
		{
			this.DisposeRuntimeResources();
		}

		internal void InitializeDarkness()
		{
			// Clears the previous texture, camera object and options subscription, so a re-run
			// after a resolution change starts from nothing.
			this.DisposeRuntimeResources();

			if (Application.isPlaying)
			{
				_darknessMask = RenderTexture.GetTemporary(Screen.width / MASK_RES_DOWNSCALE, Screen.height / MASK_RES_DOWNSCALE);
				Shader.SetGlobalTexture(_darknessMaskProperty, _darknessMask);
			}

			InitializeDarknessCamera();

			OptionsManager optionsManager = GameUtl.GameComponent<OptionsManager>();
			if (optionsManager != null)
			{
				// Removing before adding keeps the handler attached only once, however often this
				// runs.
				optionsManager.OnVideoSettingsChangedEvent -= this.OnVideoOptionsChange;
				optionsManager.OnVideoSettingsChangedEvent += this.OnVideoOptionsChange;
			}
		}

		private void OnVideoOptionsChange(OptionsManager.VideoOptions oldSettings, OptionsManager.VideoOptions newSettings)
		{
			// Only a width or height change rebuilds the mask; other video settings leave it
			// alone.
			if (oldSettings.ScreenWidth != newSettings.ScreenWidth || oldSettings.ScreenHeight != newSettings.ScreenHeight)
			{
				this.InitializeDarkness();
			}
		}

		private void InitializeDarknessCamera()
		{
			GameObject go = new GameObject("Darkness Mask Camera");
			// Keeps the helper camera object out of the hierarchy view and out of saved scenes.
			go.hideFlags = HideFlags.HideAndDontSave;
			go.transform.SetParent(this.transform);
			_darknessMaskCamera = go.AddComponent<DarknessMaskCamera>();

			if (Application.isPlaying)
			{
				CameraManager cameraManager = GameUtl.GameComponent<CameraManager>();
				if (cameraManager != null)
				{
					var cinemachineBrain = cameraManager.CinemachineBrain;
					if (cinemachineBrain != null)
					{
						_darknessMaskCamera.Init(_darknessMask, cinemachineBrain);
						return;
					}
				}
			}

			// Reached in edit mode, or when no camera manager or Cinemachine brain is available.
			_darknessMaskCamera.Init(_darknessMask, null);
		}

		private void DisposeRuntimeResources()
		{
			// Temporary textures are only requested in play mode, so the release uses the same
			// guard.
			if (Application.isPlaying && _darknessMask != null)
			{
				RenderTexture.ReleaseTemporary(_darknessMask);
				_darknessMask = null;
			}

			if (_darknessMaskCamera != null)
			{
				_darknessMaskCamera.gameObject.SmartDestroy();
			}

			OptionsManager optionsManager = GameUtl.GameComponent<OptionsManager>();
			if (optionsManager != null)
			{
				optionsManager.OnVideoSettingsChangedEvent -= this.OnVideoOptionsChange;
			}
		}
	}
}
