/*
 * Turns jump-over nav segments into a single jump point with sprint params. When animation offsets
 * are disabled, it writes a four-point arc of run points instead. ProcessCommonJump reads the
 * segment's two end points, ProcessJumpParam chooses between the arc and the clip, and the segment
 * advances by one on success. The low-wall processor flips the shared alternative slot before
 * every jump, so consecutive low walls alternate between two clips. The low-obstacle processor
 * always uses one clip with the low-wall sprint param.
 */
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
    // Sprint segment types from TacticalActorMovement.prefab
    public abstract class JumpOverProcessor: TacticalPathProcessor
    {
        /// <summary>
        /// The facing is the full 3D direction from p0 to p1, not flattened. When emitCurve is set
        /// and offsets are ignored, the arc is written whatever the clip. Otherwise a clip that
        /// Unity treats as null, missing or destroyed, returns false and writes nothing.
        /// </summary>
        protected bool ProcessJumpParam(
            AnimationClip clip, Vector3 p0, Vector3 p1,
            int segment,
            float animLength, SprintSegmentType animParam, bool emitCurve = false)
        {
            Vector3 direction = (p1 - p0).normalized;
            if (emitCurve && !PathRequest.NavigationSettings.AccountForAnimationOffsets)
            {
                EmitJumpOverCurve(p0, direction, segment, 0.5f);
                return true;
            }
            if (clip)
            {
                PathRequest.AddPathPointInfo(
                    new PathPointInfo
                    {
                        Animation = clip,
                        Position = p0,
                        Facing = direction,
                        SkipFacingLerp = true,
                        ValidInterruptMask = Entities.StopReason.None,
                        IntParams = PathProcessorUtils.GetSprintParams(animParam),
                        OriginalSegmentIndex = segment
                    });
                return true;
            }
            return false;
        }

        protected bool ProcessCommonJump(
            AnimationClip clip, float animLen,
            ref int segment,
            SprintSegmentType animParam)
        {
            if (ProcessJumpParam(clip, Path[segment].Position, Path[segment + 1].Position, segment, animLen, animParam, true))
            {
                segment++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes four run points: the anchor, two points 0.7 above the midpoint spaced arcTopWidth
        /// apart, and the anchor plus the unit direction. For example, anchor (0,0,0), direction
        /// (1,0,0) and width 0.5 give (0,0,0), (0.25,0.7,0), (0.75,0.7,0) and (1,0,0). Because
        /// direction is normalised, the landing is one unit away whatever the segment length.
        /// </summary>
        private void EmitJumpOverCurve(Vector3 anchor, Vector3 direction, int segment, float arcTopWidth)
        {
            Vector3 middle = anchor + direction / 2.0f;
            middle.y += 0.7f;
            AnimationClip walkAnim = TacticalPathProcessor.GetRunForwardAnim(Actor);

            PathRequest.AddPathPointInfo(new PathPointInfo { Animation = walkAnim, Position = anchor, OriginalSegmentIndex = segment });
            PathRequest.AddPathPointInfo(new PathPointInfo { Animation = walkAnim, Position = middle - direction * arcTopWidth / 2.0f, OriginalSegmentIndex = segment });
            PathRequest.AddPathPointInfo(new PathPointInfo { Animation = walkAnim, Position = middle + direction * arcTopWidth / 2.0f, OriginalSegmentIndex = segment });
            PathRequest.AddPathPointInfo(new PathPointInfo { Animation = walkAnim, Position = anchor + direction, OriginalSegmentIndex = segment });
        }
    }

    public class JumpOverLowWallProcessor : JumpOverProcessor
    {
        protected override bool Process(ref int segment)
        {
            if (PathRequest.IsJumpOverLowWall(segment))
            {
                // The slot is flipped before the jump is tried, so it changes even when no point
                // is written.
                _useAlternativeAnimSlot = !_useAlternativeAnimSlot;

                return ProcessCommonJump(
                    (_useAlternativeAnimSlot) ? _clips.JumpOverLowWallAlt : _clips.JumpOverLowWall,
                    1.0f,
                    ref segment,
                    (_useAlternativeAnimSlot) ? SprintSegmentType.JumpOverLowWallAlt : SprintSegmentType.JumpOverLowWall
                );
            }
            return false;
        }
    }

    public class JumpOverLowObstacleProcessor : JumpOverProcessor
    {
        protected override bool Process(ref int segment)
        {
            AnimationClip anim = _clips.JumpOverLowObstacle;
            // ProcessCommonJump runs only for low-obstacle segments, because && skips it
            // otherwise.
            return (PathRequest.IsJumpOverLowObstacle(segment) &&
                ProcessCommonJump(
                    anim,
                    2.0f,
                    ref segment,
                    SprintSegmentType.JumpOverLowWall
                )
            );
        }
    }
}
