/*
 * Turns one path segment from tile A to tile B into points along the arc that
 * Ability.GetPathPointsTo returns. If the clips are incomplete, or offsets are not accounted for,
 * each arc point is simply run through with the run-forward clip. Otherwise it emits a start point
 * at A, a blended first loop point, and a loop point for every arc point. These are lifted by the
 * start clip's vertical offset. A stop point near B and a bare point at B follow. Each call uses
 * tiles segment and segment+1 and moves on by two.
 */
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	// Processor for JetJump movement
	public class JetJumpPathProcessor : TacticalPathProcessor
	{
		/// <summary>
		/// Supplies both the arc points and the facing at a fraction of the jump.
		/// </summary>
		public ISpecialMoveAbility Ability;
		/// <summary>
		/// When null, the actor's JetJump clip sequence is used instead.
		/// </summary>
		private ClipSequence _jumpClips;
		public JetJumpPathProcessor(ISpecialMoveAbility ability, ClipSequence jumpClips = null)
		{
			Ability = ability;
			_jumpClips = jumpClips;
		}

		protected override bool Process(ref int segment)
		{
			// Needs a following tile to jump to. On the last tile the processor declines.
			if (segment >= Path.Count - 1)
				return false;

			// The route goes from A -> B, where A and B are the main path tiles,
			// all Cn points follow a smooth arc between A and B
			Vector3 positionA = Path[segment].Position;
			Vector3 positionB = Path[segment + 1].Position;
			Vector3 facing = Ability.GetFacing(positionB, 0.5f);
			ClipSequence jumpClips = _jumpClips == null ? _clips.JetJump : _jumpClips;
			var curvePoints = Ability.GetPathPointsTo(positionB);

			// The problem is reported, but processing goes on through the fallback branch below.
			if (jumpClips == null || !jumpClips.HasAllAnimations)
				RegisterProblem(Actor.TacticalNav.TacticalNavDef, "");

			if (!PathRequest.NavigationSettings.AccountForAnimationOffsets || (jumpClips == null || !jumpClips.HasAllAnimations))
			{
				foreach (var cnPoint in curvePoints)
				{
					PathRequest.AddPathPointInfo(new PathPointInfo // Cn 
					{
						Animation = GetRunForwardAnim(Actor),
						Facing = facing, 
						Position = cnPoint,
						ValidInterruptMask = StopReason.None,
						OriginalSegmentIndex = segment
					});
				}

				segment += 2;
				return true;
			}

			AnimInfo StartAnimInfo, LoopAnimInfo, StopAnimInfo;

			SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, jumpClips.Start, out StartAnimInfo);
			SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, jumpClips.Loop,  out LoopAnimInfo);
			SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, jumpClips.Stop, out StopAnimInfo);

			// Arc points are lifted by the start clip's vertical offset so the animated body lines
			// up with the arc.
			Vector3 gridHeightCorrection = StartAnimInfo.Offset.y * Vector3.up;
			
			// Add start, loop and stop move points
			PathRequest.AddPathPointInfo(new PathPointInfo // A 
			{
				Animation = jumpClips.Start, 
				Facing = facing, 
				Position = positionA,
				ValidInterruptMask = StopReason.None, 
				IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JetJumpStart),
				OriginalSegmentIndex = segment
			});

			// Blends 10% toward the first arc point. For example, A=(0,0,0), first arc point
			// (1,2,0) and a lift of 0.5 give (0.1,0.7,0).
			PathRequest.AddPathPointInfo(new PathPointInfo // Cn First
			{
				Animation = jumpClips.Loop,
				Position = 0.1f * curvePoints[0] + 0.9f * positionA + gridHeightCorrection, 
				Facing = facing, 
				ValidInterruptMask = StopReason.None, 
				IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JetJumpLoop), 
				OriginalSegmentIndex = segment
			});

			for (int i = 0; i < curvePoints.Count; i++)
			{
				// With 4 arc points, t is 0, 0.25, 0.5 and 0.75. The stop point below uses 1.
				float t = (float)i / curvePoints.Count;
				PathRequest.AddPathPointInfo(new PathPointInfo // Cn 
				{
					Animation = jumpClips.Loop,
					Position = curvePoints[i] + gridHeightCorrection,
					Facing = Ability.GetFacing(positionB, t),
					ValidInterruptMask = StopReason.None,
					IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JetJumpLoop),
					OriginalSegmentIndex = segment
				});
			}

			// Sits 90% of the way to B, with B lowered by the stop clip's vertical offset so the
			// landing clip ends on the tile.
			PathRequest.AddPathPointInfo(new PathPointInfo // last Cn point
			{
				Animation = jumpClips.Stop,
				Position = 0.1f * curvePoints[curvePoints.Count - 1] + 0.9f * (positionB - StopAnimInfo.Offset.y * Vector3.up),
				Facing = Ability.GetFacing(positionB, 1),
				ValidInterruptMask = StopReason.None,
				IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JetJumpStop),
				OriginalSegmentIndex = segment
			});

			// Carries no animation and ends the jump at the exact tile position.
			PathRequest.AddPathPointInfo(new PathPointInfo // B
			{
				Position = positionB,
				Facing = Ability.GetFacing(positionB, 0.5f),
				ValidInterruptMask = StopReason.None,
				OriginalSegmentIndex = segment
			});
		

			segment += 2;

			return true;
		}
	}
}
