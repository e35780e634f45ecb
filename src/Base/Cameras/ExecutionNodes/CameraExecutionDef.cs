/*
 * Abstract execution-tree node whose Match returns a node or null and extends a path.
 */
using Base.Defs;

namespace Base.Cameras.ExecutionNodes
{
	public abstract class CameraExecutionDef : BaseDef, ICameraExecutionNode
	{
		public abstract ICameraExecutionNode Match(CameraDirectorState state, ref string path);
	}
}
