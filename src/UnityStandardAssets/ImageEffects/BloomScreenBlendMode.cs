/*
 * Bloom blend choice between screen blending and additive blending.
 */
namespace UnityStandardAssets.ImageEffects
{
	public enum BloomScreenBlendMode
	{
		Screen,
		Add
	}
}
