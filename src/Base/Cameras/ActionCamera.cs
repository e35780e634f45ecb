/*
 * A camera behavior for action cams that reports the fog settings of the active action-camera
 * definition, read each time the component is enabled, and keeps its virtual camera disabled after
 * Awake.
 */
using Base.Core;
using Base.Lighting;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace Base.Cameras
{
	public class ActionCamera : CameraBehavior
	{
		private CameraBehavior.FogSettings _fogSettingsActionCamera;
		
		
		public override FogSettings GetFogSettings()
		{
			// fallback for running game without action cams
			if (_fogSettingsActionCamera == null)
				return base.GetFogSettings();

			return _fogSettingsActionCamera;
		}


		private void OnEnable()
		{
			// Starts from the base settings, so each early return below still leaves a usable
			// value.
			_fogSettingsActionCamera = base.GetFogSettings();

			var level = GameUtl.CurrentLevel();
			if (level == null)
				return;
			
			var levelController = level.GetComponent<TacticalLevelController>();
			if (levelController == null)
				return;

			var director = levelController.View.CameraDirector;
			// If no action cam is active, the base settings stay in use.
			if (director.ActiveCam == null)
				return;
			
			_fogSettingsActionCamera = director.ActiveCam.ActionCamDef.FogSettings;
		}

		protected void Awake()
		{
			base.Awake();
			VirtualCamera.enabled = false;
		}
	}
}
