using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	// This processor is useful for Leap Attack and other gap jumping abilities that do not stick to the ground
	// In those cases we use a standard 3 point system 
	// * ASCEND (to ascend/lift upwards)
	// * LOOP (allow moving the actor through the loop phase within a single path segment)
	// * FINISH (stop next to enemy, descend to earth and hit the attacked unit)
	public class LeapJumpPathProcessor : TacticalPathProcessor
	{
		public ISpecialMoveAbility Ability;
		private ClipSequence _jumpClips;
		public LeapJumpPathProcessor(ISpecialMoveAbility ability, ClipSequence jumpClips = null)
		{
			Ability = ability;
			_jumpClips = jumpClips;
		}

		protected override bool Process(ref int segment)
		{
			if (segment >= Path.Count - 1)
				return false;

			// The route goes from A -> B, where A and B are the main path tiles,
			// all Cn points follow a smooth arc between A and B
			Vector3 positionA = Path[segment].Position;
			Vector3 positionB = Path[segment + 1].Position;
			Vector3 facing = Ability.GetFacing(positionB, 0.5f);
			ClipSequence jumpClips = _jumpClips == null ? _clips.JetJump : _jumpClips;
			var curvePoints = Ability.GetPathPointsTo(positionB);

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

			AnimInfo StartAnimInfo, LoopAnimInfo;
			AnimInfo JumpFinishAnimInfo;

			SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, jumpClips.Start, out StartAnimInfo);
			SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, jumpClips.Loop, out LoopAnimInfo);
			SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, jumpClips.Stop, out JumpFinishAnimInfo);

			Vector3 gridHeightCorrection = StartAnimInfo.Offset.y * Vector3.up;

			Vector3 normal = Vector3.zero;
			var navComponent = PathRequest.Actor.GetComponent<TacticalNavigationComponent>();
			bool bSurfaceFacing = navComponent.TacticalNavDef.SurfaceFacing;
			float verticalOffset = 0;
			if (bSurfaceFacing)
			{
				// Normal is taken the same way at take-off as at landing; facing is rebuilt from the
				// flat direction against this normal.
				normal = PathRequest.Actor.Map.GetAverageNavNormalInArea(positionA,
					navComponent.AgentNavSettings.AgentRadius, navComponent.NavAreas, out verticalOffset);
			}
			if (bSurfaceFacing)
			{
				facing = Utl.Get3dDirectionForSurface(Utl.GetYFlatDirection(facing), normal);
			}
			// Add start, loop and stop move points
			PathRequest.AddPathPointInfo(new PathPointInfo // A 
			{
				Animation = jumpClips.Start,
				Facing = facing,
				Normal = normal,
				VerticalOffset = verticalOffset,
				Position = positionA,
				ValidInterruptMask = StopReason.None,
				IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JetJumpStart),
				OriginalSegmentIndex = segment
			});


			PathRequest.AddPathPointInfo(new PathPointInfo // Cn First
			{
				Animation = jumpClips.Loop,
				Position = 0.1f * curvePoints[0] + 0.9f * positionA + gridHeightCorrection,
				Facing = facing,
				ValidInterruptMask = StopReason.None,
				IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JetJumpLoop),
				OriginalSegmentIndex = segment,
				KeepPrevAnim = true
			});

			// KeepPrevAnim keeps the loop clip running through the arc instead of restarting it at
			// each point.
			for (var i = 0; i < curvePoints.Count; i++)
			{
				float t = (float)i / curvePoints.Count;
				PathRequest.AddPathPointInfo(new PathPointInfo // Cn 
				{
					Animation = jumpClips.Loop,
					Position = curvePoints[i] + gridHeightCorrection,
					Facing = Ability.GetFacing(positionB, t),
					ValidInterruptMask = StopReason.None,
					IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JetJumpLoop),
					OriginalSegmentIndex = segment,
					KeepPrevAnim = true
				});
			}

			normal = Vector3.zero;

			if (bSurfaceFacing)
			{
				normal = PathRequest.Actor.Map.GetAverageNavNormalInArea(positionB,
					navComponent.AgentNavSettings.AgentRadius, navComponent.NavAreas, out verticalOffset);
			}
			Vector3 finishfacing = Ability.GetFacing(positionB, 1);
			if (bSurfaceFacing)
			{
				finishfacing = Utl.Get3dDirectionForSurface(finishfacing, normal);
			}
			PathRequest.AddPathPointInfo(new PathPointInfo // Last point
			{
				Animation = jumpClips.Stop,
				Position = positionB,
				Facing = finishfacing,
				Normal = normal,
				VerticalOffset = verticalOffset,
				ValidInterruptMask = StopReason.None,
				IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JetJumpStop),
				OriginalSegmentIndex = segment,
				AnimSpeed = 1f
			});
			PathRequest.AddPathPointInfo(new PathPointInfo // B
			{
				Position = positionB,
				Facing = finishfacing,
				Normal = normal,
				VerticalOffset = verticalOffset,
				ValidInterruptMask = StopReason.None,
				OriginalSegmentIndex = segment
			});


			// processing is complete, let's scale the animation speed of the jump points
			// to the distance travelled on the jump
			float travelDistance = 0f;
			Vector3 lastPos = PathRequest.PointInfos[1].Position;
			// Sums the distance from point 1 up to the Last point, leaving out A and B; this
			// assumes PointInfos holds only this jump's points.
			for (var i = 2; i < PathRequest.PointInfos.Count-2; ++i) // skip first 2 and last 2 points
			{
				travelDistance += Vector3.Distance(
					PathRequest.PointInfos[i].Position,
					lastPos);
				lastPos = PathRequest.PointInfos[i].Position;
			}
			// Make sure animation is easing out and slowing down when the actor falls
			var jetJumpAbilityDef = (Ability as JetJumpAbility).JetJumpAbilityDef;
			float jumpAnimScaleRefValue = jetJumpAbilityDef.LeapAnimScaleRefValue;
			float refCorrectionAmplitude = jetJumpAbilityDef.LeapAnimScaleCorrectionAmplitude;

			// Short jumps are stretched more, e.g. distance 2, reference 4, amplitude 0.5 give 2 ×
			// (1.2 + 0.25) = 2.9.
			travelDistance *= 1.2f + refCorrectionAmplitude * Mathf.Clamp01(1f - travelDistance / jumpAnimScaleRefValue);
			// A zero travel distance would give an infinite or NaN speed.
			float newAnimSpeed = LoopAnimInfo.OffsetMagnitude / travelDistance;

			// Applies to the loop points only, skipping A and the last two points.
			for (var i = 1; i < PathRequest.PointInfos.Count - 2; ++i)
			{
				PathRequest.PointInfos[i].AnimSpeed = newAnimSpeed;
			}
			
			segment += 2;

			return true;
		}
	}
}
