/*
 * Holds the four step-out and step-in clips, left and right, and wraps them in the hand-variation
 * container used by tactical clip sets.
 */
using UnityEngine;
using UnityTools;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[System.Serializable]
	public class TacActorStepInOutClips : InspectorCopyableBase
	{
		public AnimationClip StepOutLeft;

		public AnimationClip StepOutRight;

		public AnimationClip StepInLeft;

		public AnimationClip StepInRight;
	}

	[System.Serializable]
	public class TacActorStepInOutVariations : TacticalClipsHandVariations<TacActorStepInOutClips>
	{
	}
}
