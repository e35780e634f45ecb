/*
 * Base for processors that turn segments of a TacticalPathRequest path into PathPointInfo
 * animation points. The public Process binds the request for a single call, runs the subclass's
 * Process and then clears it, so Path, Actor and the other accessors work only during that call. A
 * subclass returns true exactly when it consumed segments by advancing segment. The helpers decide
 * whether a segment starts or ends a run or ends in a skid, and they fit start, stop and skid
 * points. GetSprintSegmentPoints combines them into the default run sequence.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public abstract class TacticalPathProcessor
	{
		/// <summary>
		/// Shared instances built once by the static constructor and reused for every request.
		/// Per-request state lives in PathRequest only during a Process call.
		/// </summary>
		public static readonly List<TacticalPathProcessor> DefaultPathProcessors;

		protected static bool _useAlternativeAnimSlot;

		public TacticalPathRequest PathRequest { get; private set; }

		public List<PathNode> Path => PathRequest.Path;

		public TacticalActor Actor => (TacticalActor)PathRequest.Actor;

		public Animator Animator => Actor.Animator;

		public SharedData SharedData => PathRequest.Actor.SharedData;

		public INavMesh INavMesh => PathRequest.INavMesh;

		protected TacActorNavAnimActionDef _clips => Actor.ActorAnimActions.ActiveNavigationClips;

		/// <summary>
		/// Implementations must return true if and only if they advanced segment.
		/// </summary>
		protected abstract bool Process(ref int segment);

		public bool Process(TacticalPathRequest pathRequest, ref int segment)
		{
			// Throws for any actor that is not a TacticalActor, because the accessors cast to it.
			if (!(pathRequest.Actor is TacticalActor))
			{
				throw new InvalidOperationException("TacticalPathProcessor only works with TacticalActors");
			}
			PathRequest = pathRequest;
			int startSegment = segment;
			bool processed = Process(ref segment);
			// Cleared so the instance keeps no reference to the request between calls.
			PathRequest = null;
			// Flags a mismatch between the returned flag and whether segment moved. For example,
			// returning true with segment unchanged logs an error, but the result is still
			// returned.
			if (processed != !(startSegment == segment))
			{
				Debug.LogError("Inconsistent processor " + GetType().Name);
			}
			return processed;
		}

		protected void RegisterProblem(BaseDef animationsDef, string hint = "")
		{
			PathProcessorUtils.RegisterProblem(GetType(), Actor, animationsDef, hint);
		}

		static TacticalPathProcessor()
		{
			DefaultPathProcessors = new List<TacticalPathProcessor>();
			DefaultPathProcessors.Add(new JumpUpOneLevelProcessor());
			DefaultPathProcessors.Add(new ClimbUpPathProcessor());
			DefaultPathProcessors.Add(new ClimbDownPathProcessor());
			DefaultPathProcessors.Add(new JumpOverLowWallProcessor());
			DefaultPathProcessors.Add(new JumpOverLowObstacleProcessor());
			DefaultPathProcessors.Add(new ClimbLowUpProcessor());
			DefaultPathProcessors.Add(new ClimbLowDownProcessor());
			DefaultPathProcessors.Add(new SprintPathProcessor());
		}

		protected bool IsSprintStart(int segment)
		{
			// A segment starts a run when it is the first or follows a climb link. When the nav
			// def sets StopStartRunOnJump, it also starts one after a low-object climb or a jump
			// over a low wall.
			int prevSegment = segment - 1;
			bool afterLowObstacle = Actor.TacticalNav.TacticalNavDef.StopStartRunOnJump && (PathRequest.IsClimbDownLowObjectLink(prevSegment) || PathRequest.IsClimbUpLowObjectLink(prevSegment) || PathRequest.IsJumpOverLowWall(prevSegment));
			return (segment == 0 || PathRequest.IsClimbDownLink(prevSegment) || PathRequest.IsClimbUpLink(prevSegment)) | afterLowObstacle;
		}

		protected int IsSkidAtEnd(int segment)
		{
			// Needs points segment through segment+2 to compare the leg in with the leg out. With
			// 5 points, segments 0–2 can check, and segment 3 returns 0.
			if (segment > Path.Count - 3)
			{
				return 0;
			}
			// A low climb on the next leg ends the run another way, so no skid is reported.
			if (PathRequest.IsClimbLowLink(segment + 1))
			{
				return 0;
			}
			Vector3 dirIn = (Path[segment + 1].Position - Path[segment].Position).normalized;
			Vector3 dirOut = (Path[segment + 2].Position - Path[segment + 1].Position).normalized;
			float angleBehind = 65f;
			// Legs turning by more than 65° call for a skid. The sign of the nonzero result
			// selects the left (positive) or right skid in FitRunStopOrSkid.
			return PathProcessorUtils.RequiresTurn(dirIn, dirOut, angleBehind);
		}

		protected bool IsSprintStop(int segment)
		{
			int nextSegment = segment + 1;
			bool beforeLowObstacle = Actor.TacticalNav.TacticalNavDef.StopStartRunOnJump && (PathRequest.IsClimbDownLowObjectLink(nextSegment) || PathRequest.IsClimbUpLowObjectLink(nextSegment) || PathRequest.IsJumpOverLowWall(nextSegment));
			// The mirror of IsSprintStart: a stop comes on the final leg (segment Count−2), before
			// a climb link, or before a low obstacle when StopStartRunOnJump is set.
			return (segment == Path.Count - 2 || PathRequest.IsClimbDownLink(nextSegment) || PathRequest.IsClimbUpLink(nextSegment)) | beforeLowObstacle;
		}

		protected bool IsSprintStopOrSkid(int segment, bool hasSkids, out int skid)
		{
			// A plain stop takes precedence, and skids are checked only when the clips exist.
			skid = 0;
			if (IsSprintStop(segment))
			{
				return true;
			}
			if (hasSkids)
			{
				skid = IsSkidAtEnd(segment);
			}
			return skid != 0;
		}

		protected PathPointInfo FitRunStart(AnimInfo info, int segment, Vector3 initialFacing, AnimationClip clip, StopReason stopReason, SprintSegmentType segType, out Vector3 introducedPoint)
		{
			// The introduced point lies along the first leg at the smallest of the clip offset,
			// the leg length and 0.5. For offset 0.8 and leg 2, that is 0.5; for a leg of 0.3, it
			// is 0.3. It marks where the loop starts, while the start point itself stays at the
			// segment's position.
			Vector3 position = Path[segment].Position;
			Vector3 toNext = Path[segment + 1].Position - position;
			float magnitude = toNext.magnitude;
			if (magnitude <= 0.0001f)
			{
				introducedPoint = position;
			}
			else
			{
				float offset = Mathf.Min(info.OffsetMagnitude, Mathf.Min(magnitude, 0.5f));
				introducedPoint = position + toNext / magnitude * offset;
			}
			// A NaN facing means no turn was planned, so the previous leg direction is used, or
			// the actor's forward on the first segment.
			if (Utl.IsNaN(initialFacing))
			{
				initialFacing = ((segment != 0) ? (position - Path[segment - 1].Position).normalized : Actor.transform.forward);
			}
			return PathProcessorUtils.GetSprintStartPoint(position, initialFacing, segment, clip, stopReason, segType, Actor);
		}

		protected void GetRunStopCommonParams(AnimInfo info, Vector3 p0, Vector3 p1, out Vector3 introducedPoint, out Vector3 facing, out Vector3 normal, out float yAdjustment)
		{
			// Like FitRunStart, but the introduced point is pulled back from p1 toward p0 by the
			// same capped offset.
			Vector3 leg = p1 - p0;
			float magnitude = leg.magnitude;
			if (magnitude <= 0.0001f)
			{
				introducedPoint = p1;
			}
			else
			{
				float offset = Mathf.Min(info.OffsetMagnitude, Mathf.Min(magnitude, 0.5f));
				introducedPoint = p1 - leg / magnitude * offset;
			}
			normal = Vector3.zero;
			yAdjustment = 0f;
			bool surfaceFacing = Actor.TacticalNav.TacticalNavDef.SurfaceFacing;
			// Facing runs from p0 to p1 in the horizontal plane. With surface facing, it is tilted
			// to the normal averaged around p1, which also yields yAdjustment.
			facing = PathProcessorUtils.GetPlanarFacing(p0, p1);
			if (surfaceFacing)
			{
				normal = Actor.Map.GetAverageNavNormalInArea(p1, Actor.TacticalNav.AgentNavSettings.AgentRadius, Actor.TacticalNav.NavAreas, out yAdjustment);
				facing = Base.Utils.Maths.Utl.Get3dDirectionForSurface(facing, normal);
			}
		}

		protected PathPointInfo FitRunStop(AnimInfo info, Vector3 p0, Vector3 p1, int segment, AnimationClip clip, StopReason stopReason, SprintSegmentType segType)
		{
			GetRunStopCommonParams(info, p0, p1, out var introducedPoint, out var facing, out var normal, out var yAdjustment);
			return PathProcessorUtils.GetSprintStopPoint(introducedPoint, facing, normal, yAdjustment, segment, clip, stopReason, segType);
		}

		protected PathPointInfo FitRunStopOrSkid(AnimInfo stopInfo, AnimInfo skidLeftInfo, AnimInfo skidRightInfo, int skid, Vector3 p0, Vector3 p1, int segment, AnimationClip stopClip, StopReason stopReason, SprintSegmentType segStop)
		{
			PathPointInfo result;
			if (skid != 0)
			{
				// A positive skid uses the left skid clip info, and a negative one the right. The
				// vertical adjustment is not used for skid points.
				AnimInfo info = ((skid > 0) ? skidLeftInfo : skidRightInfo);
				GetRunStopCommonParams(info, p0, p1, out var introducedPoint, out var facing, out var normal, out var _);
				result = PathProcessorUtils.GetSprintSkidPoint(introducedPoint, skid, facing, segment, Actor);
			}
			else
			{
				result = FitRunStop(stopInfo, p0, p1, segment, stopClip, stopReason, segStop);
			}
			return result;
		}

		protected Vector3 GetPlanarFacing(int segment)
		{
			// Returns NaN when no leg leaves this segment, for example at −1 or at the last point.
			if (segment >= 0 && segment + 1 < Path.Count)
			{
				return PathProcessorUtils.GetPlanarFacing(Path[segment].Position, Path[segment + 1].Position);
			}
			return Utl.Vector3NaN;
		}

		protected void GetFacingVectorsFromPath(int segment, out Vector3 f0, out Vector3 f1)
		{
			// f0 is the incoming leg vector, or the actor's forward on the first segment. f1 is
			// the normalized outgoing leg.
			f0 = ((segment == 0) ? Actor.transform.forward : (Path[segment].Position - Path[segment - 1].Position));
			f1 = (Path[segment + 1].Position - Path[segment].Position).normalized;
		}

		protected bool TryTurnInPlace(int segment, out Vector3 newFacing, out PathPointInfo[] points)
		{
			// Without turn animations, newFacing stays NaN. With them, newFacing holds the
			// outgoing direction even when no turn points are produced, and callers pass it on as
			// the run's initial facing.
			newFacing = Utl.Vector3NaN;
			points = null;
			if (PathProcessorUtils.UsesTurnAnimations(Actor))
			{
				GetFacingVectorsFromPath(segment, out var init, out newFacing);
				if (PathProcessorUtils.AngleAllowsTurnInPlace(init, newFacing, 10f) && PathProcessorUtils.GetTurnInPlacePoints(Actor, Path[segment].Position, init, newFacing, segment, out points))
				{
					return true;
				}
			}
			return false;
		}

		public static AnimationClip GetRunForwardAnim(TacticalActor actor)
		{
			AnimationClip loop = actor.ActorAnimActions.ActiveNavigationClips.Run.Loop;
			// A missing run loop is reported against the nav def, and null is returned.
			if (!loop)
			{
				PathProcessorUtils.RegisterProblem(typeof(SprintPathProcessor), actor, actor.TacticalNav.TacticalNavDef);
				return null;
			}
			return loop;
		}

		/// <summary>
		/// Builds the points for one segment. There is a single loop point when animation offsets
		/// cannot be used, an end point when capping the last path point, and otherwise a mix of
		/// start, loop, stop and skid chosen by where the segment sits in the run.
		/// </summary>
		public PathPointInfo[] GetSprintSegmentPoints(int segment, bool addCap = true, StopReason stopReason = StopReason.All, ClipSequence runAnims = null, SprintSegmentType segStart = SprintSegmentType.RunStart, SprintSegmentType segLoop = SprintSegmentType.RunLoop, SprintSegmentType segStop = SprintSegmentType.RunStop)
		{
			List<PathPointInfo> segmentPoints = new List<PathPointInfo>();
			runAnims = ((runAnims == null) ? _clips.Run : runAnims);
			// Falls back when offsets are not accounted for, run clips are incomplete or the
			// animator cannot supply their infos. The fallback loop point gets its own copy of
			// NullTravelParams.
			if (!PathRequest.NavigationSettings.AccountForAnimationOffsets || !runAnims.HasAllAnimations || !runAnims.GetAllInfosFromAnimator(Actor, out var start, out var loop, out var stop))
			{
				PathPointInfo sprintLoopPoint = PathProcessorUtils.GetSprintLoopPoint(Path[segment].Position, segment, Actor, runAnims.Loop, stopReason, segLoop);
				sprintLoopPoint.IntParams = (PathIntParam[])PathProcessorUtils.NullTravelParams.Clone();
				segmentPoints.Add(sprintLoopPoint);
			}
			else if (addCap && segment == Path.Count - 1)
			{
				Vector3 facingDir = Utl.Vector3NaN;
				// With in-place turns enabled and a cover-using actor, the end point faces the
				// best idle cover pose if RequiresTurn with 10° and 140° flags a turn from the
				// last leg. Otherwise facing stays NaN.
				if (PathRequest.NavigationSettings.AccountForInplaceTurns && Actor.TacticalPerception.UsesCovers)
				{
					CoverPose bestIdleCoverPoseAt = Actor.TacticalPerception.GetBestIdleCoverPoseAt(Path[segment].Position);
					Vector3 planarFacing = GetPlanarFacing(segment - 1);
					Vector3 faceDir = bestIdleCoverPoseAt.FaceDir;
					if (!Utl.IsNaN(planarFacing) && !Utl.IsNaN(faceDir) && PathProcessorUtils.RequiresTurn(planarFacing, faceDir, 10f, 140f) != 0)
					{
						facingDir = faceDir;
					}
				}
				segmentPoints.Add(new PathPointInfo
				{
					Position = Path[segment].Position,
					IntParams = PathProcessorUtils.NullTravelParams,
					Facing = facingDir,
					OriginalSegmentIndex = segment
				});
			}
			else
			{
				AnimInfo skidLeftInfo;
				AnimInfo skidRightInfo = (skidLeftInfo = default(AnimInfo));
				// Skid infos stay default unless the skid clips exist and the animator supplies
				// their infos.
				bool hasSkids = _clips.Skids.HasAllAnimations && _clips.Skids.GetAllInfosFromAnimator(Actor, out skidLeftInfo, out skidRightInfo);
				// When the next segment ends in a skid, this segment's loop points are built with
				// steering turned off.
				bool noSteerBeforeSkid = Actor.TacticalNav.TacticalNavDef.DontSteerBeforeSkid && hasSkids && IsSkidAtEnd(segment + 1) != 0;
				// A segment that both starts and ends a run. The stop or skid is fitted on the leg
				// from the start's introduced point to the next path point.
				if (IsSprintStart(segment) && IsSprintStopOrSkid(segment, hasSkids, out var skid))
				{
					Vector3 initialFacing = Utl.Vector3NaN;
					PathPointInfo startPoint = FitRunStart(start, segment, initialFacing, runAnims.Start, stopReason, segStart, out var introducedPoint);
					PathPointInfo stopPoint = FitRunStopOrSkid(stop, skidLeftInfo, skidRightInfo, skid, introducedPoint, Path[segment + 1].Position, segment, runAnims.Stop, stopReason, segStop);
					// 2.25 is 1.5 squared, so legs shorter than 1.5 get no loop. A leg of 1.2
					// gives 1.44, which adds only the start and stop.
					if ((Path[segment + 1].Position - Path[segment].Position).sqrMagnitude < 2.25f)
					{
						segmentPoints.Add(startPoint);
						segmentPoints.Add(stopPoint);
					}
					else
					{
						PathPointInfo loopPoint = PathProcessorUtils.GetSprintLoopPoint(introducedPoint, segment, Actor, runAnims.Loop, stopReason, segLoop, !noSteerBeforeSkid);
						segmentPoints.Add(startPoint);
						segmentPoints.Add(loopPoint);
						segmentPoints.Add(stopPoint);
					}
				}
				else if (IsSprintStart(segment))
				{
					// A run start that continues. It may turn in place first, and that turn's
					// facing then seeds the start point before the loop begins at the introduced
					// point.
					Vector3 newFacing = Utl.Vector3NaN;
					if (PathRequest.NavigationSettings.AccountForInplaceTurns && PathProcessorUtils.ShouldTurnInPlaceBeforeSprint(Actor) && TryTurnInPlace(segment, out newFacing, out var points))
					{
						segmentPoints.AddRange(points);
					}
					PathPointInfo startPoint = FitRunStart(start, segment, newFacing, runAnims.Start, stopReason, segStart, out var introducedPoint);
					segmentPoints.Add(startPoint);
					PathPointInfo loopPoint = PathProcessorUtils.GetSprintLoopPoint(introducedPoint, segment, Actor, runAnims.Loop, stopReason, segLoop, !noSteerBeforeSkid);
					segmentPoints.Add(loopPoint);
				}
				else if (IsSprintStopOrSkid(segment, hasSkids, out var skidAtEnd))
				{
					// A run end: the loop begins at the segment start, and the stop or skid is
					// fitted on the full leg.
					PathPointInfo loopPoint = PathProcessorUtils.GetSprintLoopPoint(Path[segment].Position, segment, Actor, runAnims.Loop, stopReason, segLoop);
					segmentPoints.Add(loopPoint);
					PathPointInfo stopPoint = FitRunStopOrSkid(stop, skidLeftInfo, skidRightInfo, skidAtEnd, Path[segment].Position, Path[segment + 1].Position, segment, runAnims.Stop, stopReason, segStop);
					segmentPoints.Add(stopPoint);
				}
				else
				{
					// A middle segment of a run needs only a loop point.
					PathPointInfo loopPoint = PathProcessorUtils.GetSprintLoopPoint(Path[segment].Position, segment, Actor, runAnims.Loop, stopReason, segLoop, !noSteerBeforeSkid);
					segmentPoints.Add(loopPoint);
				}
			}
			return segmentPoints.ToArray();
		}
	}
}
