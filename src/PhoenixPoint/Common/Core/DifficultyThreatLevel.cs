/*
 * Four threat levels, numbered 0 for Low up to 3 for Extreme.
 */
namespace PhoenixPoint.Common.Core
{
	public enum DifficultyThreatLevel
	{
		Low,
		Medium,
		High,
		Extreme
	}
}
