/*
 * How two stereo views share one frame: not packed, stacked top and bottom, or side by side.
 */
namespace RenderHeads.Media.AVProMovieCapture
{
	public enum StereoPacking
	{
		None = 0,
		TopBottom = 1,
		LeftRight = 2
	}
}
