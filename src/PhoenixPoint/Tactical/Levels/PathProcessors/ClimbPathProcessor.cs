/*
 * Shared base for processors that replace a nav-link segment of a tactical path with animated
 * climb or drop points. A subclass's Process checks the link kind, GetClimbType maps the link's
 * nav areas to a ClimbType, and GetClimbAnimSequence picks the start, loop and stop clips.
 * EmitClimb builds the start/loop points and the stop point around two anchors when animation
 * offsets are honoured and all clips exist. If any step fails, EmitClimbFallback writes three
 * plain run points instead. All points go through PathRequest, and callers move the ref segment
 * index past what they consumed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PhoenixPoint.Tactical.Entities;
using Base.Levels.Nav;
using PhoenixPoint.Common.Core;
using Base.Utils.Maths;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
    public abstract class ClimbPathProcessor : TacticalPathProcessor
    {
        /// <summary>
        /// Selects both the clip set and whether drop or climb int params are written; GetClimbType
        /// only yields Ladder, Drop, JumpUpOneLevel or JumpOverAndDrop, while FallNoSupport is set
        /// directly by its own processor.
        /// </summary>
        public enum ClimbType
        {
            None = 0,
            Ladder,
            Drop,
            JumpOverAndDrop,
            JumpUpOneLevel,
            ClimbLowObstacle,
            FallNoSupport,
        }

        /// <summary>
        /// Only Ladder has an upward sequence; Drop, JumpOverAndDrop and FallNoSupport give one
        /// only downward and null upward, and JumpUpOneLevel always gives null, so EmitClimb falls
        /// back for it. Any other type, such as None or ClimbLowObstacle, logs an error and still
        /// returns the ladder-up sequence.
        /// </summary>
        protected ClipSequence GetClimbAnimSequence(bool up, ClimbType type)
        {
            switch (type)
            {
                case ClimbType.Ladder:
                    return up ? _clips.ClimbUpLadder : _clips.ClimbDownLadder;
                case ClimbType.Drop:
                    return up ? null : _clips.DropDown;
                case ClimbType.JumpOverAndDrop:
                    return up ? null : _clips.JumpOverAndDropDown;
                case ClimbType.FallNoSupport:
                    return up ? null : _clips.FallNoSupport;
                case ClimbType.JumpUpOneLevel:
                    return null;
                default:
                    Debug.LogError($"Unknow climb type: {type}");
                    return _clips.ClimbUpLadder;
            }
        }

        /// <summary>
        /// Tests the link's valid areas in a fixed order, so a link carrying several of these areas
        /// takes the first match: ladder, then the two drop areas, then the two jump-up areas, then
        /// the low-obstacle drop. A link with none of them, or a segment with no link at all, logs
        /// an error and is treated as Drop.
        /// </summary>
        public ClimbType GetClimbType(int segment)
        {
            NavLink link = PathRequest.GetLinkForSegment(segment);
            if (link != null)
            {
                NavAreas validAreas = link.GetValidAreas();
                if (validAreas.Contains(INavMesh.GetNavAreas(new[] { "ClimbLadder" })))
                    return ClimbType.Ladder;
                if (validAreas.Contains(INavMesh.GetNavAreas(new[] { "RoofDrop" })) || validAreas.Contains(INavMesh.GetNavAreas(new[] { "DropOneLevelMedMonster" })))
                    return ClimbType.Drop;
                if (validAreas.Contains(INavMesh.GetNavAreas(new[] { "JumpUpOneLevel" })) || validAreas.Contains(INavMesh.GetNavAreas(new[] { "JumpOneLevelMedMonster" })))
                    return ClimbType.JumpUpOneLevel;
                if (validAreas.Contains(INavMesh.GetNavAreas(new[] { "LowObstacleRoofDrop" })))
                    return ClimbType.JumpOverAndDrop;
                Debug.LogError($"Unknown link area mask in: {link.GetHolder().name}");
                return ClimbType.Drop;
            }
            Debug.LogError($"Not a link segment: {segment}");
            return ClimbType.Drop;
        }

        /// <summary>
        /// Animates only when offsets are enabled and the sequence has every clip. The start/loop
        /// and stop points are first built into local lists and added only when both builders
        /// succeed, so a half-built climb is not written. Any failure writes the three-point
        /// fallback instead. In every case the segment moves on by one, whereas
        /// EmitClimbFallbackAndAdvance moves it by two.
        /// </summary>
        protected void EmitClimb(
            Vector3 anchor0,
            Vector3 anchor1,
            float planarAnimOffset,
            ClipSequence anims,
            string trigger,
            ClimbType type,
            ref int segment)
        {
            bool emittedSuccessfully = false;

            if (PathRequest.NavigationSettings.AccountForAnimationOffsets && anims != null && anims.HasAllAnimations)
            {
                Vector3 p0 = Path[segment].Position;
                Vector3 p1 = Path[segment + 1].Position;

                if (EmitClimbStartAndLoop(p0, p1, segment, anchor0, planarAnimOffset, anims.Start, anims.Loop, trigger, type, out List<PathPointInfo> pointsBefore) &&
                    EmitClimbStop(p0, p1, segment, anchor1, planarAnimOffset, anims.Stop, type, out List<PathPointInfo> pointsAfter))
                {
                    // Apparently we need this additional free navigation point when going from start/loop animation to stop
                    // So it won't be removed by point cleanup
                    for (int i = 0; i < pointsBefore.Count; i++)
                    {
                        // Start/loop points within 0.1 units (squared distance 0.01) of the first
                        // stop point are left out, so a loop point landing on the stop position is
                        // not written twice.
                        if ((pointsBefore[i].Position - pointsAfter[0].Position).sqrMagnitude > 0.01f)
                            PathRequest.AddPathPointInfo(pointsBefore[i]);
                    }
                    PathRequest.AddPathPointInfos(pointsAfter);

                    emittedSuccessfully = true;
                }
            }

            if (!emittedSuccessfully)
            {
                EmitClimbFallback(segment);
            }

            segment++;
        }

        /// <summary>
        /// Adds one point at p0 that plays the clip, faces the horizontal direction from p0 to p1
        /// and carries the sprint params for animParam. It succeeds only when animation info is
        /// found for the clip on this animator; otherwise it adds nothing and returns false.
        /// </summary>
        protected bool TryFitCommonAnim(
            AnimationClip clip, 
            Vector3 p0, 
            Vector3 p1, 
            SprintSegmentType animParam, 
            int segment)
        {
            if (SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, clip, out  AnimInfo shiftClimbInfo))
            {
                Vector3 facing = GetClimbFacing(p0, p1);
                PathIntParam[] intParams = PathProcessorUtils.GetSprintParams(animParam);

                PathRequest.AddPathPointInfo(
                    new PathPointInfo
                    {
                        Animation = clip,
                        Facing = facing,
                        Position = p0,
                        IntParams = intParams,
                        OriginalSegmentIndex = segment
                    });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the horizontal direction from the next point back to this one, the reverse of
        /// travel, so callers negate it. For example, points (0,0,0) then (2,3,0) give (-1,0,0),
        /// which negates to (1,0,0). At the last point it returns the NaN vector.
        /// </summary>
        protected Vector3 GetFacingForSegment(int segment)
        {
            return segment + 1 < Path.Count ? GetClimbFacing(Path[segment + 1].Position, Path[segment].Position) : Utl.Vector3NaN;
        }

        /// <summary>
        /// Flattens the start-to-end vector onto the ground plane and normalises it. If the flat
        /// length is under 0.01 (squared 0.0001), as for points stacked straight above each other,
        /// it returns the NaN vector instead of normalising a near-zero vector.
        /// </summary>
        protected Vector3 GetClimbFacing(Vector3 startPoint, Vector3 endPoint)
        {
            Vector3 climbDir = endPoint - startPoint;
            Vector3 facing = new Vector3(climbDir.x, 0.0f, climbDir.z);
            if (facing.sqrMagnitude >= 0.0001f)
                facing = facing.normalized;
            else
                facing = Utl.Vector3NaN;
            return facing;
        }

        /// <summary>
        /// Builds the single stop point. The anchor is pulled back along the facing by the planar
        /// offset, then shifted against the stop clip's vertical offset; a clip with Offset.y of
        /// -1.5 places the point 1.5 above the anchor. Drops use DropStop; other types use
        /// JumpUpFloor when the clip rises and ClimbDownStop otherwise. It returns false with a
        /// null list when the animator has no info for the clip.
        /// </summary>
        private bool EmitClimbStop(
            Vector3 startPoint,
            Vector3 endPoint,
            int segment,
            Vector3 anchorPoint,
            float planarAnimOffset,
            AnimationClip stopAnim,
            ClimbType type,
            out List<PathPointInfo> points)
        {
            points = null;
            if (SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, stopAnim, out AnimInfo animInfoStop))
            {
                points = new List<PathPointInfo>();

                Vector3 facing = GetClimbFacing(startPoint, endPoint);
                Vector3 animAnchor = CorrectAnchorPoint(anchorPoint, facing, planarAnimOffset);
                Vector3 stopInfoPos = animAnchor - animInfoStop.Offset.y * Vector3.up;

                if (type == ClimbType.Drop || type == ClimbType.JumpOverAndDrop)
                {
                    points.Add(new PathPointInfo
                    {
                        Animation = stopAnim,
                        Facing = facing,
                        Position = stopInfoPos,
                        IntParams = PathProcessorUtils.GetDropParams(DropSegmentType.DropStop),
                        ValidInterruptMask = StopReason.None,
                        OriginalSegmentIndex = segment
                    });
                }
                else
                {
                    ClimbSegmentType stopSegment = animInfoStop.Offset.y > 0.0f ? ClimbSegmentType.JumpUpFloor : ClimbSegmentType.ClimbDownStop;
                    points.Add(new PathPointInfo
                    {
                        Animation = stopAnim,
                        Facing = facing,
                        Position = stopInfoPos,
                        IntParams = PathProcessorUtils.GetClimbParams(stopSegment),
                        ValidInterruptMask = StopReason.None,
                        OriginalSegmentIndex = segment
                    });
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forces an uninterruptible, steering run to startPoint only when the animation's start
        /// lies ahead along linkFacing (positive dot product). When it lies behind or exactly
        /// sideways, it returns false and pi stays null.
        /// </summary>
        protected bool GetUninteruptableSprint(Vector3 linkFacing, Vector3 startPoint, int segment, Vector3 animStartPoint, out PathPointInfo pi)
        {
            pi = null;

            Vector3 directionToAnim = animStartPoint - startPoint;
            // If we don't want to get to the animation starting point, do normal processing
            // If the animation requires going further, force a run to the animation starting point
            if (Vector3.Dot(linkFacing, directionToAnim) > 0.0f)
            {
                pi = new PathPointInfo
                {
                    Animation = GetRunForwardAnim(Actor),
                    Position = startPoint,
                    ValidInterruptMask = StopReason.None,
                    DoSteering = true,
                    OriginalSegmentIndex = segment
                };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the anchor back against the facing by planarOffset; for example, anchor (5,0,5),
        /// facing (1,0,0) and offset 0.3 give (4.7,0,5).
        /// </summary>
        protected static Vector3 CorrectAnchorPoint(Vector3 anchor, Vector3 facing, float planarOffset)
        {
            return anchor - planarOffset * facing;
        }

        /// <summary>
        /// Builds two points. The start clip is placed behind the anchor by the absolute forward
        /// (z) offset of the clip, so its built-in forward motion ends at the anchor. The loop
        /// point sits at the anchor raised by the start clip's vertical offset, where that clip
        /// finishes. For example, anchor (0,2,0), facing (0,0,1), offset z 0.8 and y 1.2 give a
        /// start at (0,2,-0.8) and a loop at (0,3.2,0). It returns false with a null list when the
        /// start clip has no info.
        /// </summary>
        protected bool EmitClimbStartAndLoop(
            Vector3 startPoint, 
            Vector3 endPoint, 
            int segment, 
            Vector3 anchorPoint, 
            float planarAnimOffset, 
            AnimationClip startAnim, 
            AnimationClip loop, 
            string trigger, 
            ClimbType type,
            out List<PathPointInfo> points)
        {
            points = null;
            if (SharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, startAnim, out AnimInfo animInfoStart))
            {
                Vector3 facing = GetClimbFacing(startPoint, endPoint);
                Vector3 animAnchor = CorrectAnchorPoint(anchorPoint, facing, planarAnimOffset);
                Vector3 animStartPos = animAnchor - Mathf.Abs(animInfoStart.Offset.z) * facing;
                points = new List<PathPointInfo>();
                // Built-in offset: add it before climb point
                if (type == ClimbType.Drop || type == ClimbType.JumpOverAndDrop)
                {
                    // Drops use the drop int params: StepThenDrop for a plain drop,
                    // JumpOverThenDrop for the low-obstacle drop, then DropLoop for the loop.
                    DropSegmentType segmentType = type == ClimbType.Drop ? DropSegmentType.StepThenDrop : DropSegmentType.JumpOverThenDrop;
                    points.Add(new PathPointInfo
                    {
                        Animation = startAnim,
                        Facing = facing,
                        Position = animStartPos,
                        SkipFacingLerp = true,
                        IntParams = PathProcessorUtils.GetDropParams(segmentType),
                        ValidInterruptMask = StopReason.None,
                        OriginalSegmentIndex = segment
                    });
                    points.Add(new PathPointInfo
                    {
                        Animation = loop,
                        Position = animAnchor + animInfoStart.Offset.y * Vector3.up,
                        IntParams = new PathIntParam[] 
                        {
                            new PathIntParam
                            {
                                Name = "DropSegmentType",
                                Value = (int)DropSegmentType.DropLoop
                            }
                        },
                        ValidInterruptMask = StopReason.None,
                        OriginalSegmentIndex = segment
                    });
                }
                else
                {
                    // A positive vertical offset in the start clip marks an upward climb; a zero
                    // or negative offset is treated as a climb down for both the start and loop
                    // params.
                    bool isUp = animInfoStart.Offset.y > 0.0f;
                    ClimbSegmentType climbParam = isUp ? ClimbSegmentType.ClimbUpStart : ClimbSegmentType.ClimbDownStart;
                    points.Add(new PathPointInfo
                    {
                        Animation = startAnim,
                        Facing = facing,
                        Position = animStartPos,
                        SkipFacingLerp = true,
                        IntParams = PathProcessorUtils.GetClimbParams(climbParam),
                        ValidInterruptMask = StopReason.None,
                        OriginalSegmentIndex = segment
                    });
                    points.Add(new PathPointInfo
                    {
                        Animation = loop,
                        Position = animAnchor + animInfoStart.Offset.y * Vector3.up,
                        IntParams = new PathIntParam[]
                        {
                            new PathIntParam
                            {
                                Name = "ClimbSegmentType",
                                Value = isUp ? (int)ClimbSegmentType.ClimbUpLoop : (int)ClimbSegmentType.ClimbDownLoop
                            }
                        },
                        ValidInterruptMask = StopReason.None,
                        OriginalSegmentIndex = segment
                    });
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes three uninterruptible, steering run points: the start, a corner and the end.
        /// Going up, the corner keeps the start's x and z at the end height; otherwise it keeps the
        /// end's x and z at the start height. For example, (0,0,0) to (1,3,0) turns at (0,3,0), and
        /// (0,3,0) to (1,0,0) turns at (1,3,0). Only the first point sets a facing, and the first
        /// and last carry null travel params.
        /// </summary>
        protected void EmitClimbFallback(int segment)
        {
            Vector3 pos0 = Path[segment].Position;
            Vector3 pos1 = Path[segment + 1].Position;

            // Fallback: normal processing
            PathRequest.AddPathPointInfo(
                new PathPointInfo
                {
                    Animation = GetRunForwardAnim(Actor),
                    Facing = -GetFacingForSegment(segment),
                    Position = pos0,
                    ValidInterruptMask = StopReason.None,
                    DoSteering = true,
                    IntParams = PathProcessorUtils.NullTravelParams, 
                    OriginalSegmentIndex = segment
                });


            PathRequest.AddPathPointInfo(
                new PathPointInfo
                {
                    Animation = GetRunForwardAnim(Actor),
                    Position = pos0.y < pos1.y ? new Vector3(pos0.x, pos1.y, pos0.z) : new Vector3(pos1.x, pos0.y, pos1.z),
                    ValidInterruptMask = StopReason.None,
                    DoSteering = true,
                    OriginalSegmentIndex = segment
                });

            PathRequest.AddPathPointInfo(
                new PathPointInfo
                {
                    Animation = GetRunForwardAnim(Actor),
                    Position = pos1,
                    ValidInterruptMask = StopReason.None,
                    DoSteering = true,
                    IntParams = PathProcessorUtils.NullTravelParams, 
                    OriginalSegmentIndex = segment
                });
        }

        /// <summary>
        /// Advances by two, so the next point is treated as consumed along with the current one,
        /// unlike EmitClimb, which advances by one.
        /// </summary>
        protected void EmitClimbFallbackAndAdvance(ref int segment)
        {
            EmitClimbFallback(segment);
            segment += 2;
        }

    }
}
