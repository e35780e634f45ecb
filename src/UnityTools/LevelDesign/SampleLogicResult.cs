/*
 * A sampled float Value alongside an integer count of Entries.
 */
namespace UnityTools.LevelDesign
{
	public struct SampleLogicResult
	{
		public float Value;

		public int Entries;
	}
}
