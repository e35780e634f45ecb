/*
 * Serializable ids for nine full-body biped effectors, from Body at 0 through RightFoot at 8.
 */
using System;
namespace RootMotion.FinalIK
{
	[Serializable]
	public enum FullBodyBipedEffector
	{
		Body,
		LeftShoulder,
		RightShoulder,
		LeftThigh,
		RightThigh,
		LeftHand,
		RightHand,
		LeftFoot,
		RightFoot
	}
}
