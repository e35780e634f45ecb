using System;
using Base.Cameras;
using Base.Core;
using SETUtil;
using UnityEngine;
using SETUtil.Common.Extend;

namespace UnityTools
{

	/// <summary>
	/// A GUI that allows the quick profiling of disabling or enabling
	/// specified layers for a given camera. Remember to call <see cref="Draw"/>
	/// within a MonoBehaviour's OnGUI to draw the layout.
	/// 
	/// The profiled camera is taken from the game's camera manager.
	/// </summary>
	public class CameraLayerProfiler
	{
		private const int MAX_LAYER_INDEX = 31;
		
		private readonly Camera _camera;
		private Vector2 _scrollView = Vector2.zero;

		public CameraLayerProfiler()
		{
			_camera = GameUtl.GameComponent<CameraManager>().Camera;
		}
		/// <summary>
		/// Shows a dynamically generated GUILayout arrangement showing all buttons
		/// for each layer and indiciates if the layer is visible on the profiled
		/// camera. Make sure OnGUI is the caller to draw.
		/// </summary>
		public void Draw()
		{
			// Early skip if initalized weirdly
			if (_camera == null) {
				GUILayout.Label("No Camera");
				return;
			}
			_scrollView = GUILayout.BeginScrollView( _scrollView );
			// Culling masks are 32-bit, so layers 0 to 31 cover every bit. Layer 31 gives 1 << 31,
			// a negative int, which the bitwise toggles still handle.
			for (var layer = 0; layer <= MAX_LAYER_INDEX; ++layer)
			{
				bool visible = _camera.cullingMask.ContainsFlag(1 << layer);
				var bitValue = 1 << layer;
				EditorUtil.BeginColorPocket();
				try
				{	
					if(visible)
					{
						GUI.color = Color.green;
					}
					
					if (GUILayout.Button($"{layer} {LayerMask.LayerToName(layer)}"))
					{
						if (visible)
						{
							// Clears only this layer's bit; for example, layer 3 removes 8 and
							// leaves the rest of the mask as it was.
							_camera.cullingMask &= ~bitValue;
						}
						else
						{
							_camera.cullingMask |= bitValue;
						}
					}
				}
				catch(Exception x)
				{
					Debug.LogError($"ERR on layer index {layer}. Bit value = {bitValue}. {x}");
				}
				// Called after the catch so the pushed color is restored even when a row throws.
				EditorUtil.EndColorPocket();
			}
			GUILayout.EndScrollView();
		}
	}
}
