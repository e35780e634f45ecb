/*
 * Builds the path points for a ram charge. It needs at least two path tiles, and the ram, prepare
 * and finish clips must be both defined and present on the actor's animator. Otherwise it logs an
 * error and declines. Segment 0 also gets a prepare clip point. Every segment before the last adds
 * the sprint points from GetSprintSegmentPoints, using the ram start, loop and stop types. The
 * last tile gets a finish clip point and a point with no travel params. Each call moves on by
 * exactly one segment.
 */
using UnityEngine;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using Base.Utils.Maths;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public class RamPathProcessor : TacticalPathProcessor
	{
		protected override bool Process(ref int segment)
		{
			if (Path.Count < 2)
				return false;

			ClipSequence ram = Actor.ActorAnimActions.ActiveNavigationClips.Ram;
			AnimationClip ramPrepare = Actor.ActorAnimActions.ActiveNavigationClips.RamPrepare;
			AnimationClip ramFinish = Actor.ActorAnimActions.ActiveNavigationClips.RamFinish;

			// This checks only that the clip sequence is defined. The next check confirms the
			// animator actually holds each clip.
			if (!ram.HasAllAnimations)
			{
				Debug.LogError("The actor " + Actor + " is missing some ram animations in the action def.");
				return false;
			}

			AnimInfo startInfo, loopInfo, stopInfo, finishInfo, prepareInfo;
			AnimationInfos animInfos = Actor.SharedData.AnimationInfos;
			if (!ram.GetAllInfosFromAnimator(Actor, out startInfo, out loopInfo, out stopInfo) ||
			    !animInfos.GetAnimInfo(Actor.Animator.gameObject, ramPrepare, out prepareInfo) ||
			    !animInfos.GetAnimInfo(Actor.Animator.gameObject, ramFinish, out finishInfo))
			{
				Debug.LogError("The animator on " + Actor + " is missing some ram animations.");
				return false;
			}

			// The last tile ends the charge. The sprint points are not built for it.
			if (segment == Path.Count - 1)
			{
				Vector3 pos = this.Path[segment].Position;
				Vector3 normal = Vector3.zero;
				bool surfaceFacing = Actor.TacticalNav.TacticalNavDef.SurfaceFacing;
				float verticalOffset = 0;
				// The surface normal and vertical offset are only gathered for surface-facing
				// navigation. Otherwise they stay zero.
				if (surfaceFacing)
				{
					normal = Actor.Map.GetAverageNavNormalInArea(pos,
						Actor.TacticalNav.AgentNavSettings.AgentRadius, Actor.TacticalNav.NavAreas, out verticalOffset);
				}
				this.PathRequest.AddPathPointInfo(new PathPointInfo
				{
					Animation = finishInfo.Clip,
					Position = pos,
					Normal = normal,
					VerticalOffset = verticalOffset,
					IntParams = PathProcessorUtils.GetSprintParams(SprintSegmentType.RamFinish),
					OriginalSegmentIndex = segment
				});
				this.PathRequest.AddPathPointInfo(new PathPointInfo
				{
					Position = this.Path[segment].Position,
					Normal = normal,
					VerticalOffset = verticalOffset,
					IntParams = PathProcessorUtils.NullTravelParams,
					OriginalSegmentIndex = segment
				});
			}
			else
			{
				// The prepare clip plays once, before the first sprint segment.
				if (segment == 0)
				{
					// add start play position
					this.PathRequest.AddPathPointInfo(new PathPointInfo
					{
						Animation = prepareInfo.Clip,
						Position = this.Path[segment].Position,
						IntParams = PathProcessorUtils.GetSprintParams(SprintSegmentType.RamPrepare),
						OriginalSegmentIndex = segment
					});
				}
				// StopReason.NavigationCanceled is passed in, unlike the jump and mount points,
				// which all use StopReason.None.
				this.PathRequest.AddPathPointInfos(GetSprintSegmentPoints(segment, false, StopReason.NavigationCanceled, ram, SprintSegmentType.RamStart, SprintSegmentType.RamLoop, SprintSegmentType.RamStop));
			}
			++segment;
			
			return true;
		}
	}
}
