/*
 * Inverts the result of its single child filter; a null CameraFilter makes Filter throw.
 */
using Base.Defs;

namespace Base.Cameras.Filters
{
	public class CameraNotFilterDef : CameraFilterDef, INode
	{
		public CameraFilterDef CameraFilter;

		public override bool Filter(CameraDirectorState state) => !CameraFilter.Filter(state);

		public virtual string GetName() => "Not";
	}
}
