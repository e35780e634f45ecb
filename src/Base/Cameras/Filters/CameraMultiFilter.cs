/*
 * Shared base that gives the composite filters their list of child conditions.
 */
using System.Collections.Generic;

namespace Base.Cameras.Filters
{
	public abstract class CameraMultiFilter : CameraFilterDef
	{
		public List<CameraFilterDef> Conditions;
	}
}
