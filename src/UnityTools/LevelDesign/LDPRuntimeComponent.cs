/*
 * Shows the level design profiler and camera layer profiler as an in-game immediate-mode overlay,
 * switched on and off through a console command. Toggle flips a flag on the component found on the
 * object returned by GameUtl.Game(). OnGUI then creates both profilers on first use and draws
 * their panels in fixed screen areas on every GUI pass while the flag is set. The information list
 * and the visualization are drawn after the panels.
 */
using Base.Core;
using Base.Utils.GameConsole;
using UnityEngine;

namespace UnityTools.LevelDesign {
	public class LDPRuntimeComponent : MonoBehaviour {

		private LevelDesignProfiler _levelDesignProfiler;
		private CameraLayerProfiler _cameraLayerProfiler;

		private bool _active;

		[ConsoleCommand(Command = "toggle_ldp", Description = "Toggles the Level Design Profiler tool")]
		public static void Toggle(IConsole consoe) {
			// Because of the null-conditional call, the command does nothing when GameUtl.Game()
			// returns null or when that object has no LDPRuntimeComponent.
			LDPRuntimeComponent runtimeComponent = GameUtl.Game()?.GetComponent<LDPRuntimeComponent>();

			if (runtimeComponent != null) {
				runtimeComponent._active = !runtimeComponent._active;
			}
		}

		private void OnGUI() {
			if (!_active)
				return;

			if (_levelDesignProfiler == null) {
				_levelDesignProfiler = new LevelDesignProfiler();
				// The profiler's close request flips the same flag that Toggle uses, so closing
				// the panel hides the overlay until the command runs again.
				_levelDesignProfiler.onCloseActionRequest.AddListener(() => { _active = !_active; });
				_levelDesignProfiler.IsGameDraw = true;
			}

			if (_cameraLayerProfiler == null) {
				_cameraLayerProfiler = new CameraLayerProfiler();
			}

			// A box at x 10, y 300, 100 pixels wide and 250 high holds the main profiler panel;
			// the camera layer panel is placed 200 pixels from the right edge at the same height.
			GUILayout.BeginArea(new Rect(10, 300, 100, 250), new GUIStyle("Box"));
			_levelDesignProfiler.DrawMain();
			GUILayout.EndArea();

			GUILayout.BeginArea(new Rect(Screen.width - 200, 300, 200, 250), new GUIStyle("Box"));
			_cameraLayerProfiler.Draw();
			GUILayout.EndArea();

			if (_levelDesignProfiler.ShowInformationList) {
				GUILayout.BeginArea(_levelDesignProfiler.GetInformationListRect(10, 100), new GUIStyle("Box"));
				_levelDesignProfiler.DrawInformationListContents();
				GUILayout.EndArea();
			}

			// This call sits outside any GUILayout area, so whatever it draws uses plain screen
			// coordinates.
			_levelDesignProfiler.DrawVisualization();
		}
	}
}
