/*
 * Flags enum whose members from Speed on each hold one bit, 1 up to 16384; Endurance is 0, the
 * value with no bits set.
 */
using System;

namespace PhoenixPoint.Common.Entities
{
	[Serializable]
	[Flags]
	public enum StatModificationTarget
	{
		// Base Attributes
		Endurance = 0,
		Speed = 1,
		Willpower = 2,

		// Stats
		Health = 4,
		Armour = 8,
		CarryWeight = 16,
		Perception = 32,
		HearingRange = 64,
		Stealth = 128,
		BonusHealValue = 256,
		BonusAttackDamage = 512,
		BonusAttackRange = 1024,
		Accuracy = 2048,
		BonusProjectilesPerShot = 4096,
		WillPoints = 8192,
		ActionPoints = 16384
	}
}
