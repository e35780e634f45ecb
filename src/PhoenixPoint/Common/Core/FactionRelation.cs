/*
 * Relation bit flags; All is -1, which sets every bit.
 */
using System;

namespace PhoenixPoint.Common.Core
{
	[Flags]
	public enum FactionRelation
	{
		Enemy = 1,
		Neutral = 2,
		Friend = 4,
		All = -1
	}
}
