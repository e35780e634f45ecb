/*
 * Asset-menu entry for a first-person camera node that adds nothing to CamDef.
 */
using UnityEngine;

namespace Base.Cameras.CameraNodes
{
	[CreateAssetMenu(fileName = "FirstPersonCamDef", menuName = "Defs/Cameras/FirstPersonCam")]
	public class FirstPersonCamDef : CamDef
	{
	}
}
