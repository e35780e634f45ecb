/*
 * Reasons for an operation, with gaps in the explicit numbering.
 */
namespace PhoenixPoint.Common.Core
{
	public enum OperationReason
	{
		None,
		Purchase = 1,
		Maintenance = 2,
		Stolen = 3,
		Reward = 20,
		Gift = 22,
		Production = 24,
		Scrap = 26,
		Research = 27,
		Cheat = 30
	}
}
