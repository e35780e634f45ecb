/*
 * Default run processor: each call turns one segment into run start, loop, stop or skid points
 * through GetSprintSegmentPoints, filtered by the given stop reasons.
 */
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public class SprintPathProcessor : TacticalPathProcessor
	{
		private StopReason _stopReasonMask;

		/// <summary>
		/// StopReason.All is passed through to every generated point unless narrowed here.
		/// </summary>
		public SprintPathProcessor(StopReason stopReasonMask = StopReason.All)
		{
			_stopReasonMask = stopReasonMask;
		}

		protected override bool Process(ref int segment)
		{
			PathRequest.AddPathPointInfos(GetSprintSegmentPoints(segment, addCap: true, _stopReasonMask, null, SprintSegmentType.RunStart, SprintSegmentType.RunLoop, SprintSegmentType.RunStop));
			segment++;
			return true;
		}
	}
}
