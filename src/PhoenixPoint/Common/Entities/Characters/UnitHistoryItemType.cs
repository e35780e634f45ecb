/*
 * Eleven kinds of unit history entry, numbered 0 to 10 in order.
 */
namespace PhoenixPoint.Common.Entities.Characters
{
	public enum UnitHistoryItemType
	{
		DamageDealt,
		DamageReceived,
		HealingDone,
		HealingReceived,
		KilledActor,
		Died,
		CompletedObjective,
		TriggeredObject,
		AbilityUsage,
		AbilityAPSpent,
		AbilityWPSpent
	}
}
