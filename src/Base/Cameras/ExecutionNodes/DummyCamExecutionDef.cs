/*
 * Leaf node with no camera; it matches any state and appends only its name.
 */
using Base.Defs;

namespace Base.Cameras.ExecutionNodes
{
	public class DummyCamExecutionDef : CameraExecutionDef, INode
	{

		public string GetName() => "Dummy Camera Node";

		public override ICameraExecutionNode Match(CameraDirectorState state, ref string path)
		{
			path += "/" + name;
			return this;
		}

	}
}
