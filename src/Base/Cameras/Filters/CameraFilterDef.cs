/*
 * Abstract filter asset that decides whether a camera director state qualifies.
 */
using Base.Defs;

namespace Base.Cameras.Filters
{
	public abstract class CameraFilterDef : BaseDef, ICameraFilterNode
	{
		public abstract bool Filter(CameraDirectorState state);
	}
}
