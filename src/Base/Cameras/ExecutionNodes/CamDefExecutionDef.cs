/*
 * Leaf of the camera execution tree that holds the camera definition to run and matches any state.
 */
using Base.Cameras.CameraNodes;
using Base.Defs;

namespace Base.Cameras.ExecutionNodes
{
	public class CamDefExecutionDef : CameraExecutionDef, INode
	{
		public CamDef Camera;
		public CameraDirectorHint[] StateFrom;

		public string GetName() => Camera?.name ?? "No camera!";

		/// <summary>
		/// Appends its own asset name and then the camera's name, if one is set, e.g.
		/// "/Node/PlanarCam".
		/// </summary>
		public override ICameraExecutionNode Match(CameraDirectorState state, ref string path)
		{
			path += "/" + name;

			if (Camera != null)
			{
				path += "/" + Camera.name;
			}

			return this;
		}
	}
}
