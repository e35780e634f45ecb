/*
 * HDR bloom setting: automatic, forced on or forced off.
 */
namespace UnityStandardAssets.ImageEffects
{
	public enum HDRBloomMode
	{
		Auto,
		On,
		Off
	}
}
