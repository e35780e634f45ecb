/*
 * Conditions that end a capture: none, a frame count, seconds encoded or seconds elapsed.
 */
namespace RenderHeads.Media.AVProMovieCapture
{
	public enum StopMode
	{
		None,
		FramesEncoded,
		SecondsEncoded,
		SecondsElapsed
	}
}
