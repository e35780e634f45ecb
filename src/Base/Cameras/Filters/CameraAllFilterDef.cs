/*
 * Logical AND over Conditions: it stops at the first failing condition, and an empty list passes.
 */
using Base.Defs;

namespace Base.Cameras.Filters
{
	public class CameraAllFilterDef : CameraMultiFilter, INode
	{
		public override bool Filter(CameraDirectorState state)
		{
			foreach (CameraFilterDef condition in Conditions)
			{
				if (!condition.Filter(state))
				{
					return false;
				}
			}

			return true;
		}

		public virtual string GetName() => "All";
	}
}
