/*
 * Names of global shader keywords; ShaderQualityController toggles the low-quality one.
 */
namespace Base.ShaderControls;

public static class ShadersInfo
{
	public static string LOW_QUALITY_KEYWORD = "_SHD_LOW_ON";

	public static string TRIPLANAR_KEYWORD = "_TRIPLANAR_ON";
}
