/*
 * Passes only when the state's animation-event parameters are tactical ones whose event ID equals
 * AnimationEventId exactly; other or missing parameters fail.
 */
using Base.Defs;
using PhoenixPoint.Tactical.Cameras;

namespace Base.Cameras.Filters
{
	public class TacCameraAnimationEventFilterDef : CameraFilterDef, INode
	{
		public string AnimationEventId = "";

		public override bool Filter(CameraDirectorState state)
		{
			if (state.GetParams(CameraDirectorHint.AnimationEvent) is TacAnimationEventCamDirectorParams animationEventParams)
			{
				return animationEventParams.AnimationEventID == AnimationEventId;
			}

			return false;
		}

		public string GetName() => $"AnimationEvent is {AnimationEventId}";
	}
}
