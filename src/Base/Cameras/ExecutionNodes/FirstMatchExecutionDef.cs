/*
 * Branch node of the camera execution tree. If its filter accepts the director state, it asks each
 * child in list order and returns the first non-null match; otherwise it returns null.
 */
using System.Collections.Generic;
using Base.Cameras.Filters;
using Base.Defs;
using Base.Utils.Dbg;

namespace Base.Cameras.ExecutionNodes
{
	public class FirstMatchExecutionDef : CameraExecutionDef, INode
	{
		public string Name = "";
		public CameraFilterDef FilterDef;
		public List<CameraExecutionDef> Children;

		/// <summary>
		/// An earlier matching child hides every later one, and this node's name is appended after
		/// the winning child's entries.
		/// </summary>
		public ICameraExecutionNode MatchChild(CameraDirectorState state, ref string path)
		{
			foreach (CameraExecutionDef child in Children)
			{
				ICameraExecutionNode match = child.Match(state, ref path);
				if (match != null)
				{
					path += "/" + name;
					return match;
				}
			}

			return null;
		}

		public override ICameraExecutionNode Match(CameraDirectorState state, ref string path)
		{
			if (!Filter(state))
			{
				return null;
			}

			return MatchChild(state, ref path);
		}

		public string GetName() => Name;

		public bool Filter(CameraDirectorState state)
		{
			// A null FilterDef makes this call throw; ValidateObject reports that case.
			return FilterDef.Filter(state);
		}

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (FilterDef == null)
			{
				Diag.LogError($"Camera node {name} does not have a FilterDef!", this);
			}
		}
	}
}
