/*
 * Serializable axis choice; the implicit values X 0, Y 1 and Z 2 are what get stored, so keep this
 * order.
 */
using System;
namespace RootMotion
{
	[Serializable]
	public enum Axis
	{
		X,
		Y,
		Z
	}
}
