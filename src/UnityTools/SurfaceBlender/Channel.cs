/*
 * Texture channel choice: R, G, B and A as 0 to 3, and Grayscale as 4.
 */
namespace UnityTools.SurfaceBlender
{
	public enum Channel
	{
		R = 0,
		G = 1,
		B = 2,
		A = 3,
		Grayscale = 4
	}
}
