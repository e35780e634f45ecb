/*
 * Logical OR over Conditions: it stops at the first passing condition, and an empty list fails.
 */
using Base.Defs;

namespace Base.Cameras.Filters
{
	public class CameraAnyFilterDef : CameraMultiFilter, INode
	{
		public override bool Filter(CameraDirectorState state)
		{
			foreach (CameraFilterDef condition in Conditions)
			{
				if (condition.Filter(state))
				{
					return true;
				}
			}

			return false;
		}

		public virtual string GetName() => "Any";

	}

}
