/*
 * Two tweak levels, Basic (0) and Complex (1).
 */
namespace UnityStandardAssets.ImageEffects
{
	public enum TweakMode34
	{
		Basic,
		Complex
	}
}
