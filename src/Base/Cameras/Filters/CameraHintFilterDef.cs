/*
 * Passes when the director state contains the chosen hint; GetName shows that hint.
 */
using Base.Defs;

namespace Base.Cameras.Filters
{
	public class CameraHintFilterDef : CameraFilterDef, INode
	{
		public CameraDirectorHint Hint;

		public override bool Filter(CameraDirectorState state) => state.Contains(Hint);

		public string GetName() => Hint.ToString();
	}
}
