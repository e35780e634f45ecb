/*
 * No core or one of three levels, numbered 0 to 3.
 */
namespace PhoenixPoint.Common.Core
{
	public enum AICoreType
	{
		None,
		Level1,
		Level2,
		Level3
	}
}
