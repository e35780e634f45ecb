/*
 * Texture kind for blending, either Default (0) or Normal (1).
 */
namespace UnityTools.SurfaceBlender
{
	public enum TextureType
	{
		Default,
		Normal
	}
}
