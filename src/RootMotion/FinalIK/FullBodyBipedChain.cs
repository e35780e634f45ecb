/*
 * Serializable ids for the four limb chains of a full-body biped, numbered 0 to 3.
 */
using System;
namespace RootMotion.FinalIK
{
	[Serializable]
	public enum FullBodyBipedChain
	{
		LeftArm,
		RightArm,
		LeftLeg,
		RightLeg
	}
}
