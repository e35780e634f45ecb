/*
 * A flags enum whose only member has the value 0.
 */
using System;

namespace PhoenixPoint.Common.Entities
{
	[Serializable]
	[Flags]
	public enum BonusStatTarget
	{
		BonusProficiencyAccuracy = 0
	}
}
