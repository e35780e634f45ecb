/*
 * Sets fog density for each camera type once the level has loaded. The component registers itself
 * as a level-state listener in Awake. On the Loaded state it gives planar scroll cameras the
 * high-camera density, and clear-shot orbit and first-person cameras the low-camera density. Any
 * other camera behaviour keeps its current override.
 */
using Base.Cameras;
using Base.Core;
using Base.Levels;
using PhoenixPoint.Tactical.Cameras;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Design
{
    public class LevelFogSettings : MonoBehaviour, ILevelStateListener
    {
		public float FogDensityHiCam = 0.05f;
		public float FogDensityLowCam = 0.03f;

		public int LevelListenerPriority => 0;

		private void Awake()
		{
			GameUtl.LevelComponentOf(gameObject).AddLevelStateListener(this);
		}

		public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
		{
			// Earlier states are ignored because camera behaviours are only updated on Loaded.
			if (newState == Level.State.Loaded)
			{
				foreach (CameraBehavior cameraBehavior in GameUtl.Game().GetComponent<CameraManager>().CameraBehaviors)
				{
					if (cameraBehavior is PlanarScrollCamera)
					{
						cameraBehavior.FogDensityOverride = FogDensityHiCam;
					}
					else if (cameraBehavior is CMClearShotOrbitCamera || cameraBehavior is FirstPersonCamera)
					{
						cameraBehavior.FogDensityOverride = FogDensityLowCam;
					}
				}
			}
        }
    }
}
