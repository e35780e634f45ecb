/*
 * Handles a step where the next path point is lower than the current one, without checking for a
 * nav link. It writes a drop loop at the start and a drop stop near the end, using the
 * FallNoSupport clip sequence. It returns false when there is no next point, when the path does
 * not descend, or when clips or their animator info are missing. On success it advances the
 * segment by two.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
    //Below a broken bridge where you just fall
    public class FallNoSupportPathProcessor: ClimbPathProcessor
    {
        protected override bool Process(ref int segment)
        {
            // The last point has no successor to fall to.
            if (segment >= Path.Count - 1)
                return false;
            Vector3 startTilePos = Path[segment].Position;
            Vector3 endTilePos = Path[segment + 1].Position;
            if (endTilePos.y >= startTilePos.y)
                return false;

            ClimbType type = ClimbType.FallNoSupport;
            ClipSequence anims = GetClimbAnimSequence(false, type);
            // Normal processing
            if (anims != null && !anims.HasAllAnimations)
            {
                RegisterProblem(Actor.TacticalNav.TacticalNavDef, $"Type: {type}");
                return false;
            }

            // Info for all three clips must be found, though only the stop info is used to place
            // the landing.
            if (anims == null || !anims.GetAllInfosFromAnimator(Actor, out AnimInfo _, out AnimInfo _, out AnimInfo animInfoStop))
            {
                return false;
            }

            // Loop has no offsets
            PathRequest.AddPathPointInfo(
                new PathPointInfo
                {
                    Animation = anims.Loop,
                    Position = startTilePos,
                    ValidInterruptMask = StopReason.None,
                    IntParams = PathProcessorUtils.GetDropParams(DropSegmentType.DropLoop),
                    OriginalSegmentIndex = segment
                });

            // Stop anim may have a built-in position shift
            Vector3 stopInfoPos = endTilePos - animInfoStop.Offset.y * Vector3.up;
            // With endTilePos.y of 2 and a stop Offset.y of -0.4, this point sits at y 2.4.
            PathRequest.AddPathPointInfo(
                new PathPointInfo
                {
                    Animation = anims.Stop,
                    Position = stopInfoPos,
                    ValidInterruptMask = StopReason.None,
                    IntParams = PathProcessorUtils.GetDropParams(DropSegmentType.DropStop),
                    OriginalSegmentIndex = segment
                });

            segment += 2;
            return true;
        }
    }
}
