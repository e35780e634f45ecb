/*
 * Base component for one camera mode. Awake finds the CameraManager among the parents, takes the
 * game's Timing, captures the virtual camera's starting parameters and hides the object. SetActive
 * switches the GameObject and its Cinemachine priority. While the behavior is active, a per-frame
 * routine calls UpdateParams and then applies the result of CameraAnimation at the current time to
 * the virtual camera. Subclasses override the virtual hooks for cursor and center positions,
 * hints, animation and fog.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Levels;
using Base.Lighting;
using Cinemachine;
using UnityEngine;

namespace Base.Cameras
{
	/// <summary>
	/// A negative execution order makes this Awake run before the Awake of scripts with the default
	/// order.
	/// </summary>
	[DefaultExecutionOrder(-110)]
	public class CameraBehavior : MonoBehaviour
	{
		public CameraManager CameraManager { get; protected set; }
		public Camera Camera => CameraManager.Camera;

		public CinemachineVirtualCameraBase VirtualCameraBase;
		public virtual CinemachineVirtualCamera VirtualCamera => VirtualCameraBase as CinemachineVirtualCamera;

		public Timing Time { get; private set; }

		public Func<TimeUnit, CameraParams> CameraAnimation { get; protected set; }

		public bool Active { get; protected set; }
		public float FogDensityOverride = -1f;
		
		/// <summary>
		/// A multiplier of 1 leaves the scene fog density as it is, and this instance turns border
		/// fog off, unlike the class default of 1.
		/// </summary>
		private FogSettings _fogSettings = new FogSettings {FogDensityMultiplier = 1f, BorderFogDensity = 0};
		
		public virtual FogSettings GetFogSettings()
		{
			return _fogSettings;
		}
		
		[Serializable]
		public class FogSettings
		{
			public float FogDensityMultiplier = 1f;
			public float BorderFogDensity = 1f;
			
			static readonly int _borderFogDensityProperty = Shader.PropertyToID("_BorderFogDensity");

			/// <summary>
			/// Linear blend written into currentSettings: weight 0 gives A and weight 1 gives B.
			/// For example, multipliers 1 and 3 at weight 0.25 give 0.75 + 0.75 = 1.5. Weight is
			/// not clamped.
			/// </summary>
			public static void Lerp(FogSettings settingsA, FogSettings settingsB, FogSettings currentSettings, float weight)
			{
				currentSettings.FogDensityMultiplier = (1 - weight) * settingsA.FogDensityMultiplier + weight * settingsB.FogDensityMultiplier;
				currentSettings.BorderFogDensity = (1 - weight) * settingsA.BorderFogDensity + weight * settingsB.BorderFogDensity;
			}

			public void CopyTo(FogSettings settings)
			{
				settings.FogDensityMultiplier = FogDensityMultiplier;
				settings.BorderFogDensity = BorderFogDensity;
			}
			
			/// <summary>
			/// Scales the fog density of the current lighting settings instead of setting an
			/// absolute value, and does nothing if the lighting manager or its settings are
			/// missing.
			/// </summary>
			public void Apply()
			{
				var lightingManager = GameUtl.Game().GetComponent<LightingManager>();
				if (lightingManager == null)
					return;
				
				var lightingSettings = lightingManager.CurrentLightingSettingsDef;
				if (lightingSettings == null)
					return;
				
				RenderSettings.fogDensity = FogDensityMultiplier * lightingSettings.LightingSettingsData.SceneLighting.LightingData.fogDensity;
				Shader.SetGlobalFloat(_borderFogDensityProperty, BorderFogDensity);
			}
		}

		/// <summary>
		/// The enabled priority is higher than the disabled one, so Cinemachine prefers the active
		/// behavior's virtual camera.
		/// </summary>
		public static int DisabledPriority = -1;
		public static int EnabledPriority = 1;
		private IUpdateable _runningUpdate;

		protected virtual bool AnimateCameraParams => true;

		private CameraParams _initialCameraParams;
		
		public virtual Vector2 CursorScreenPos => Vector2.zero;
		public virtual Vector3 CursorWorldPos => Vector3.zero;
		public virtual Vector2 CenterScreenPos => new (Camera.pixelWidth / 2f, Camera.pixelHeight / 2f);
		public virtual Vector3 CenterWorldPos => Vector3.zero;
		public virtual Vector3 FinalTarget => Vector3.zero;
		public virtual Vector3 Target => Vector3.zero;
		

		protected virtual void Awake()
		{
			CameraManager = GetComponentInParent<CameraManager>();
			Time = GameUtl.Game().GetComponent<TimeSource>().Timing;
			// These captured parameters are what DefaultCameraAnimation returns every frame, so a
			// behavior without its own animation holds its starting pose.
			_initialCameraParams.GetFromVirtualCamera(VirtualCamera);
			gameObject.SetActive(false);
			VirtualCameraBase.Priority = DisabledPriority;
		}

		public void SetActive(bool activate)
		{
			// A repeated call with the same value returns here, so the update routine is started
			// or stopped only once per change.
			if (Active == activate)
				return;
			// OnActivate runs before Active changes, so overrides still see the previous value.
			OnActivate(activate);
			Active = activate;
			
			gameObject.SetActive(activate);
			VirtualCameraBase.Priority = activate ? EnabledPriority : DisabledPriority;

			if (activate)
			{
				// The default of -1 means the fog density is left unchanged.
				if (FogDensityOverride >= 0)
				{
					RenderSettings.fogDensity = FogDensityOverride;
				}
				
				_runningUpdate = Time.Start(BehaviorUpdate());
			}
			else
			{
				_runningUpdate.Stop();
				_runningUpdate = null;
			}
		}


		private IEnumerator<NextUpdate> BehaviorUpdate()
		{
			// The first yield skips the activation frame, so the first update happens on the
			// following frame.
			yield return NextUpdate.NextFrame;
			while (true)
			{
				UpdateParams();
				if (AnimateCameraParams)
				{
					CameraAnimation.Invoke(Time.Now).SetToVirtualCamera(VirtualCamera);
				}
				yield return NextUpdate.NextFrame;
			}
		}

		protected virtual CameraParams DefaultCameraAnimation(TimeUnit time)
		{
			return _initialCameraParams;
		}

		protected virtual void UpdateParams() { }

		public virtual void OnActivate(bool activate)
		{
			// The animation is reset to the default on every activation and deactivation; an
			// override can assign its own after calling this.
			CameraAnimation = DefaultCameraAnimation;
		}

		/// <summary>
		/// Returning false reports that the hint was not handled.
		/// </summary>
		public virtual bool HandleHint(CameraHint hint, object param)
		{
			return false;
		}


		public virtual string BehaviorInfo()
		{
			return "";
		}

		public virtual Ray GetPickingRay()
		{
			return Camera.ScreenPointToRay(CursorScreenPos);
		}
	}
}
