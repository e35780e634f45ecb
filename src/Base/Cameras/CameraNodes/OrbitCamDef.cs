/*
 * Orbit camera node naming which director transforms serve as its orbit origin and its target.
 */
using UnityEngine;

namespace Base.Cameras.CameraNodes
{
	[CreateAssetMenu(fileName = "OrbitCamDef", menuName = "Defs/Cameras/OrbitCam")]
	public class OrbitCamDef : CamDef
	{
		public DirectorParamsTransform Origin = DirectorParamsTransform.Origin;
		public DirectorParamsTransform Target = DirectorParamsTransform.Target;
	}
}
