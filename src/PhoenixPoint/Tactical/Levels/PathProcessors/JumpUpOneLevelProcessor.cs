/*
 * Handles climb-up links whose nav areas mark a one-level jump. When animation offsets are
 * honoured, it writes a single JumpUpFloor point for the jump clip at the start. Otherwise it
 * writes the three-point run fallback. It returns false for any other link type.
 */
using Base.Levels.Nav;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
    public class JumpUpOneLevelProcessor: ClimbPathProcessor
    {
        protected override bool Process(ref int segment)
        {
            if (!PathRequest.IsClimbUpLink(segment))
                return false;

            ClimbType type = GetClimbType(segment);
            if (type != ClimbType.JumpUpOneLevel)
                return false;

            if (PathRequest.NavigationSettings.AccountForAnimationOffsets)
            {
                // Separate animation for jump up, no extra Position translations
                AnimationClip jump = _clips.JumpUpOneLevel;
                // GetFacingForSegment points against travel, so it is negated to face forward.
                Vector3 facing = -GetFacingForSegment(segment);
                if (jump != null)
                {
                    PathRequest.AddPathPointInfo(
                        new PathPointInfo
                        {
                            Animation = jump,
                            Facing = facing,
                            Position = Path[segment].Position,
                            ValidInterruptMask = StopReason.None,
                            IntParams = PathProcessorUtils.GetClimbParams(ClimbSegmentType.JumpUpFloor),
                            OriginalSegmentIndex = segment
                        });
                }
                else
                {
                    // With no jump clip, only the problem is reported and no point is written for
                    // the segment, yet the segment is still consumed below.
                    RegisterProblem(Actor.TacticalNav.TacticalNavDef, $"Type: {type}");
                }
            }
            else
            {
                // Fallback: same as normal sprint
                EmitClimbFallback(segment);
            }
            // Advances by one whether the jump point, the fallback or nothing was written.
            segment++;
            return true;
        }
    }
}
