/*
 * Layout edges as flag values, and four rotations in quarter-turn steps.
 */
using System;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	[Flags]
	public enum PhoenixBaseLayoutEdge
	{
		Top = 0,
		Bottom = 1,
		Left = 2,
		Right = 4
	}

	public enum PhoenixBaseLayoutRotation
	{
		Rot0,
		Rot90,
		Rot180,
		Rot270
	}
}
