/*
 * Builds the path points for an actor moving onto an animated mount. It adds start and loop clips
 * at path tile 0, a stop clip at tile 1, and then an idle clip or a bare point at tile 1. IsValid
 * needs all three mount phases in the actor's active navigation clips. Process checks this again
 * and needs at least two tiles.
 */
using UnityEngine;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Animations;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public class AnimatedMountProcessor : TacticalPathProcessor
	{
		/// <summary>
		/// Its forward vector is the facing of the stop point, so the actor ends up aligned with
		/// the mount.
		/// </summary>
		protected Transform _mountPoint;
		public AnimatedMountProcessor(Transform mountPoint)
		{
			_mountPoint = mountPoint;
		}

		public static bool IsValid(TacticalActor actor)
		{
			return actor.ActorAnimActions.ActiveNavigationClips.Mount.Start != null && 
				actor.ActorAnimActions.ActiveNavigationClips.Mount.Loop != null && 
				actor.ActorAnimActions.ActiveNavigationClips.Mount.Stop != null;
		}

		protected override bool Process(ref int segment)
		{
			if (!IsValid(Actor))
				return false;

			if (Path.Count < 2)
				return false;
			
			// The start point keeps the actor's current forward. The loop point at the same
			// position then turns to the path's planar facing.
			PathRequest.AddPathPointInfo(new PathPointInfo
			{
				Animation = _clips.Mount.Start,
				Position = Path[0].Position,
				Facing = Actor.transform.forward,
				IntParams = PathProcessorUtils.GetMountParams(MountSegmentType.Start),
				ValidInterruptMask = StopReason.None,
				OriginalSegmentIndex = segment
			});
			
			PathRequest.AddPathPointInfo(new PathPointInfo
			{
				Animation = _clips.Mount.Loop,
				Position = Path[0].Position,
				Facing = GetPlanarFacing(0),
				IntParams = PathProcessorUtils.GetMountParams(MountSegmentType.Loop),
				ValidInterruptMask = StopReason.None,
				OriginalSegmentIndex = segment
			});

			PathRequest.AddPathPointInfo(new PathPointInfo
			{
				Animation = _clips.Mount.Stop,
				Facing = _mountPoint.forward,
				Position = Path[1].Position,
				IntParams = PathProcessorUtils.GetMountParams(MountSegmentType.Stop),
				ValidInterruptMask = StopReason.None,
				OriginalSegmentIndex = segment
			});

			// if we have mount Idle, otherwise skip it (nothing to play)
			if (_clips.MountIdle)
			{
				PathRequest.AddPathPointInfo(new PathPointInfo
				{
					Animation = _clips.MountIdle,
					Position = Path[1].Position,
					IntParams = PathProcessorUtils.GetMountParams(MountSegmentType.Idle),
					ValidInterruptMask = StopReason.None,
					OriginalSegmentIndex = segment
				});
			}
			else
			{
				// With no idle clip, this point carries no animation but still marks the arrival
				// at tile 1.
				PathRequest.AddPathPointInfo(new PathPointInfo
				{
					Position = Path[1].Position,
					ValidInterruptMask = StopReason.None,
					OriginalSegmentIndex = segment
				});
			}

			// Four points were added, but the path index moves on by two segments.
			segment += 2;

			return true;
		}
	}
}
