/*
 * Build inclusion choices; Exclude is 8, the others 0 and 1.
 */
namespace PhoenixPoint.Common.Levels.MapGeneration
{
	public enum MapPlotBuildDirective
	{
		EditorOnly,
		Release,
		Exclude = 8
	}
}
