/*
 * Base definition for the camera node assets, adding a transition-lock flag.
 */
using Base.Defs;

namespace Base.Cameras.CameraNodes
{
	public class CamDef : BaseDef
	{
		public bool LockDuringTransition;
	}
}
