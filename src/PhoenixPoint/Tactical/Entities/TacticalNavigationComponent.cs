/*
 * Moves a tactical actor along a computed path by stepping through a list of path point infos.
 * Each point sets animator parameters, and each frame the actor's position and facing are sampled
 * from the clip's normalized time, or from a movement speed along the points. NavigateRoutine
 * disables the nav obstacle, waits for animator transitions to settle and runs ExecutePoints over
 * the current request's nodes and point infos. It then restores carving and records a StopReason.
 * Each transform update can also trigger overwatch, window breaking and door opening from the
 * actor's collider bounds. StopReason is shared state: it is cleared on start, set by the stop and
 * cancel calls, and checked against each segment's interrupt mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils;
using Cinemachine.Utility;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using PhoenixPoint.Tactical.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

public class TacticalNavigationComponent : NavMeshNavigationComponent
{
	/// <summary>
	/// Selects which segments HandleDebugPause reports while ExecutePoints runs; None turns the
	/// reporting off.
	/// </summary>
	public enum DebugPauseEvent
	{
		None = 0,
		OnSegment = 1,
		OnClimb = 2,
		OnStepOut = 3
	}

	/// <summary>
	/// Index into the point info list of the segment being executed. It stays -1 outside navigation
	/// and is reset to -1 in OnNavigateEnd, and GetCurrentNavLink returns null while it is
	/// negative.
	/// </summary>
	public int CurrentPointInfoSegment { get; protected set; } = -1;

	/// <summary>
	/// Divisor that turns distance travelled into action points when ExecutePoints consumes AP. For
	/// example, a factor of 2 and 6 units travelled subtracts 3 AP. It is copied from the def in
	/// Initialize, so it can be changed per instance.
	/// </summary>
	public float DistanceToAPFactor { get; set; }

	public Animator Animator => _animator ?? (_animator = GetComponentInChildren<Animator>());

	public TacticalNavigationComponentDef TacticalNavDef => this.Def<TacticalNavigationComponentDef>();

	public TacticalActor TacticalActor => (TacticalActor)Actor;

	public TacticalLevelController TacticalLevel => TacticalActor.TacticalLevel;

	public TacticalMap TacticalMap => (TacticalMap)Map;

	/// <summary>
	/// The first reason given wins, because StopWhenPossible and CancelNavigation only write when
	/// the value is None. ForceCancelWhenPossible always overwrites it, and StartNavigation clears
	/// it.
	/// </summary>
	public StopReason StopReason { get; protected set; }

	public TacticalPathRequest CurrentTacPath => (TacticalPathRequest)CurrentPath;

	public NavigationSettings NavigationSettings => CurrentTacPath.NavigationSettings;

	/// <summary>
	/// Changed only through SetTriggerOverwatch (IncRef/DecRef) from OnNavigateStart and
	/// OnNavigateEnd. While it tests true, every transform update asks the level to trigger
	/// overwatch against this actor.
	/// </summary>
	private RefCountedBool _triggerOverwatch { get; set; } = new RefCountedBool();

	public DebugPauseEvent DebugPause;

	public bool PrintPathPoints;

	public float FacingLerp { get; private set; }

	public bool IsExecutingFacing { get; private set; }

	public bool DrawGizmos = true;

	private Animator _animator;

	private SharedData _sharedData;

	public override void Initialize()
	{
		base.Initialize();
		// SharedData holds the AnimInfo table that every animation lookup in this component reads.
		_sharedData = GameUtl.GameComponent<SharedData>();
		DistanceToAPFactor = TacticalNavDef.DistanceToAPFactor;
	}

	public override void OnActorEnteredPlay(ActorComponent actor)
	{
		base.OnActorEnteredPlay(actor);
		CurrentTacPath.Actor = TacticalActor;
		// Snaps the spawn position onto the floor layers with a 0.5 tolerance passed to SnapXYZ.
		// When the def allows spawning in the air, the original height is kept and only the
		// horizontal snap applies.
		Vector3 spawnPos = TacticalActor.Map.SnapXYZ(TacticalActor.Pos, FloorLayers, 0.5f);
		if (TacticalNavDef.CanSpawnInAir)
		{
			spawnPos.y = TacticalActor.Pos.y;
		}
		// Moves the actor only when the snapped position differs by more than 1e-5.
		if (!global::Base.Utils.Maths.Utl.Equals(spawnPos, TacticalActor.Pos, 1E-05f))
		{
			TacticalActor.SetPosition(spawnPos);
		}
	}

	public NavLink GetCurrentNavLink()
	{
		int currentPointInfoSegment = CurrentPointInfoSegment;
		return (currentPointInfoSegment >= 0) ? CurrentTacPath.GetLinkForSegment(currentPointInfoSegment) : null;
	}

	/// <summary>
	/// Returns false with a default AnimInfo when the point has no clip or no info is registered
	/// for it. SamplePath still reads that default info, so its IsLooping and Duration are the
	/// default values in that case.
	/// </summary>
	private bool GetAnimInfoForSegment(List<PathPointInfo> path, int seg, out AnimInfo ai)
	{
		ai = default(AnimInfo);
		return path[seg].Animation != null && _sharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, path[seg].Animation, out ai);
	}

	private void PrintAnimInfo(List<PathPointInfo> points, int segment)
	{
		if (GetAnimInfoForSegment(points, segment, out var ai))
		{
			ai.Print();
		}
	}

	private bool GetCurrentAnimInfo(out AnimInfo ai)
	{
		AnimationClip currentAnim = GetCurrentAnim();
		if (currentAnim != null)
		{
			return _sharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, currentAnim, out ai);
		}
		ai = default(AnimInfo);
		return false;
	}

	private float GetCurrentAnimSpeed()
	{
		float result = 1f;
		if (GetCurrentAnimInfo(out var ai))
		{
			result = ai.Speed;
		}
		return result;
	}

	private bool CheckStopRequest(List<PathPointInfo> points, int segment)
	{
		// A stop request is honoured only at a segment whose ValidInterruptMask shares a bit with
		// the current StopReason. Until such a segment is reached, the actor keeps moving.
		// Cancelling here makes ExecutePoints break out of its loop.
		if (StopReason != 0 && (points[segment].ValidInterruptMask & StopReason) != 0)
		{
			Debug.Log($"Navigation Interrupted: {StopReason}");
			CancelNavigation();
			return true;
		}
		return false;
	}

	/// <summary>
	/// With a clip given, waits until the animator's current clip is that clip. With null, waits
	/// until the current non-looping clip's normalized time reaches 1. Either wait gives up after 5
	/// seconds of accumulated Timing.Delta, logs an error and forces the "High Idle" state.
	/// </summary>
	private IEnumerator<NextUpdate> WaitForAnimation(AnimationClip animation)
	{
		float timeToWait = 5f;
		float timePassed = 0f;
		if (animation == null)
		{
			AnimInfo animatorAnim;
			bool isValidAnimPlaying = GetCurrentAnimInfo(out animatorAnim);
			while (isValidAnimPlaying && !animatorAnim.IsLooping)
			{
				if (PhoenixPoint.Tactical.UI.Utils.GetCurrentAnimTime(Animator) < 1f)
				{
					yield return NextUpdate.NextFrame;
					timePassed += Timing.Delta;
					if (!(timePassed > timeToWait))
					{
						continue;
					}
					Debug.LogError($"{base.name} is waiting for animation {GetCurrentAnim()} to finish timed out. Is animation looped?", this);
					Animator.Play("High Idle");
				}
				yield break;
			}
			yield break;
		}
		while (GetCurrentAnim() != animation)
		{
			yield return NextUpdate.NextFrame;
			timePassed += Timing.Delta;
			if (timePassed > timeToWait)
			{
				Debug.LogError($"{base.name} is waiting for animation {animation} timed out. Current animation: {GetCurrentAnim()}", this);
				CurrentTacPath.PrintPath();
				Animator.Play("High Idle");
				break;
			}
		}
	}

	private void SetAnimatorParamsForPoint(PathPointInfo ppi)
	{
		if (ppi.IntParams != null)
		{
			PathIntParam[] intParams = ppi.IntParams;
			foreach (PathIntParam pathIntParam in intParams)
			{
				Animator.SetInteger(pathIntParam.Name, pathIntParam.Value);
			}
		}
		if (ppi.FloatParams != null)
		{
			PathFloatParam[] floatParams = ppi.FloatParams;
			foreach (PathFloatParam pathFloatParam in floatParams)
			{
				Animator.SetFloat(pathFloatParam.Name, pathFloatParam.Value);
			}
		}
		if (ppi.Triggers != null)
		{
			string[] triggers = ppi.Triggers;
			foreach (string name in triggers)
			{
				Animator.SetTrigger(name);
			}
		}
		// Update with zero delta applies the parameters and triggers to the state machine now,
		// without advancing animation time.
		Animator.Update(0f);
	}

	private AnimationClip GetCurrentAnim()
	{
		return PhoenixPoint.Tactical.UI.Utils.GetCurrentAnim(Animator);
	}

	private void PrintCrtDebug(List<PathPointInfo> points, Vector3 pos, int segment, float distTravelled)
	{
		Debug.Log("segment: " + segment);
		AnimationClip currentAnim = GetCurrentAnim();
		Debug.Log("animator current clip: " + currentAnim);
		Debug.Log("state time time: " + PhoenixPoint.Tactical.UI.Utils.GetCurrentAnimTime(Animator));
		_sharedData.AnimationInfos.GetAnimInfo(Animator.gameObject, currentAnim, out var ai);
		Debug.Log("clip off: " + ai.Offset);
		Debug.Log("speed: " + CurrentSpeed);
		Debug.Log("distTravelled: " + distTravelled);
		Debug.Log($"path length: {points.GetLength()}");
		Debug.Log($"pos: {pos}");
		Debug.Log("===========================");
	}

	private bool SegAnimChangesPosition(List<PathPointInfo> path, int segment)
	{
		// Returns false for points that skip position lerp, and for clips whose root offset is
		// nearly zero (sqrMagnitude ≤ 1e-5), which are played in place. When no AnimInfo is found,
		// the segment is treated as moving.
		if (path[segment].SkipPosLerp)
		{
			return false;
		}
		if (GetAnimInfoForSegment(path, segment, out var ai))
		{
			return ai.Offset.sqrMagnitude > 1E-05f;
		}
		return true;
	}

	private static bool GetFacingLerpVectors(List<PathPointInfo> path, int segment, out Vector3 f0, out Vector3 f1)
	{
		// Both vectors default to +Z. Steering points return false here because SamplePath
		// computes their facing from a look-ahead point instead.
		f0 = (f1 = new Vector3(0f, 0f, 1f));
		PathPointInfo pathPointInfo = path[Mathf.Min(path.Count - 1, segment)];
		if (pathPointInfo.SkipFacingLerp)
		{
			return false;
		}
		if (global::Base.Utils.Maths.Utl.IsNaN(pathPointInfo.Facing) || pathPointInfo.DoSteering)
		{
			return false;
		}
		f0 = pathPointInfo.Facing;
		// Indices clamp to the last point. Near the end, the next point and the one after it can
		// be the same point, which gives a zero direction and returns false unless the next point
		// has its own facing.
		PathPointInfo nextPointInfo = path[Mathf.Min(path.Count - 1, segment + 1)];
		if (!global::Base.Utils.Maths.Utl.IsNaN(nextPointInfo.Facing))
		{
			f1 = nextPointInfo.Facing;
			return true;
		}
		Vector3 travelDir = path[Mathf.Min(path.Count - 1, segment + 2)].Position - nextPointInfo.Position;
		float sqrLength = travelDir.sqrMagnitude;
		if (sqrLength > 0.0001f)
		{
			f1 = travelDir / Mathf.Sqrt(sqrLength);
			return true;
		}
		return false;
	}

	private static bool LerpFacingInSegment(List<PathPointInfo> path, int segment, float t, out Vector3 facing)
	{
		facing = Vector3.zero;
		if (GetFacingLerpVectors(path, segment, out var f0, out var f1))
		{
			facing = Vector3.Slerp(f0, f1, t);
			return true;
		}
		return false;
	}

	private static void GetSegmentPoints(List<PathPointInfo> path, int segment, out PathPointInfo p0, out PathPointInfo p1)
	{
		p0 = path[segment];
		// On the final segment p0 and p1 are the same point.
		int index = Mathf.Min(segment + 1, path.Count - 1);
		p1 = path[index];
	}

	private void GetTransformFromSeg(List<PathPointInfo> path, int segment, out Vector3 position, out Vector3 facing)
	{
		GetSegmentPoints(path, segment, out var p0, out var p1);
		position = p0.Position;
		if (global::Base.Utils.Maths.Utl.IsNaN(p0.Facing))
		{
			// With no stored facing, faces toward the next point. At the last point this is a zero
			// vector, which SetPlanarFacing and Set3dFacing ignore as too short.
			facing = p1.Position - p0.Position;
		}
		else
		{
			facing = p0.Facing;
		}
	}

	/// <summary>
	/// Advances the per-frame segment state and outputs the sampled position and facing. There are
	/// three cases. A finished one-shot clip or a mismatched clip jumps straight to the next
	/// segment. A one-shot clip places the actor by its normalized time. A looping or kept clip
	/// moves the actor by speed along the points, or turns it in place. When it jumps,
	/// distTravelled snaps to the cumulative distance of the new segment's point.
	/// </summary>
	private void SamplePath(List<global::Base.Levels.PathNode> pathNodes, List<PathPointInfo> points, float movementSpeed, ref float distTravelled, ref float segLerp, ref int segment, out Vector3 position, out Vector3 facing)
	{
		GetSegmentPoints(points, segment, out var p0, out var p1);
		GetAnimInfoForSegment(points, segment, out var ai);
		bool hasCurrentAnimInfo = GetCurrentAnimInfo(out var currentAi);
		GetTransformFromSeg(points, segment, out position, out facing);
		float currentAnimTime = PhoenixPoint.Tactical.UI.Utils.GetCurrentAnimTime(Animator);
		// These clip checks are skipped while the animator is blending between states.
		if (!Animator.IsInTransition(0))
		{
			// A one-shot clip at normalized time 1 or more ends its segment, unless the point
			// keeps the previous animation.
			if (!ai.IsLooping && !p0.KeepPrevAnim && currentAnimTime >= 1f)
			{
				segment++;
				GetTransformFromSeg(points, segment, out position, out facing);
				distTravelled = pathNodes.GetDistanceToPoint(segment);
				return;
			}
			// The animator is playing a clip other than this segment's clip, so the segment is
			// treated as done.
			if (currentAi.Clip != p0.Animation)
			{
				segment++;
				GetTransformFromSeg(points, segment, out position, out facing);
				distTravelled = pathNodes.GetDistanceToPoint(segment);
				return;
			}
		}
		// For one-shot clips, progress through the segment follows the normalized clip time, so a
		// clip at time 0.25 puts the actor a quarter of the way from p0 to p1.
		if (hasCurrentAnimInfo && !currentAi.IsLooping && !p0.KeepPrevAnim)
		{
			if (currentAi.Clip != p0.Animation)
			{
				segment++;
				GetTransformFromSeg(points, segment, out position, out facing);
				distTravelled = pathNodes.GetDistanceToPoint(segment);
				return;
			}
			segLerp = currentAnimTime;
			if (SegAnimChangesPosition(points, segment))
			{
				// Distance along the segment is the chord length times clip time. For example, a
				// 2-unit segment at time 0.5 adds 1 to the distance up to the segment's point.
				float segDistance = (p1.Position - p0.Position).magnitude * segLerp;
				distTravelled = pathNodes.GetDistanceToPoint(segment) + segDistance;
				position = Vector3.Lerp(p0.Position, p1.Position, segLerp);
			}
			if (LerpFacingInSegment(points, segment, segLerp, out var lerpedFacing))
			{
				facing = lerpedFacing;
			}
		}
		else if (segment < points.Count - 1)
		{
			// Distance is converted to length along the points, advanced by speed times delta and
			// re-sampled. For example, speed 3 and delta 0.02 add 0.06 per frame.
			if (SegAnimChangesPosition(points, segment))
			{
				// Distance is clamped to the path's total cumulative distance before conversion,
				// so the sample cannot run past the end.
				float cumulativeDistance = pathNodes[pathNodes.Count - 1].CumulativeDistance;
				if (distTravelled > cumulativeDistance)
				{
					distTravelled = cumulativeDistance;
				}
				float lengthTravelled = pathNodes.DistanceToLength(points, distTravelled);
				lengthTravelled += movementSpeed * (float)Timing.Delta;
				int oldSegment = segment;
				float crtSegT;
				Vector3 lerpedPosition = points.LerpInPoints(lengthTravelled, out segment, out crtSegT);
				// At most one segment is advanced per frame, even if a long frame crosses several
				// points, so each segment's entry logic in ExecutePoints runs.
				segment = Mathf.Clamp(segment, oldSegment, oldSegment + 1);
				PathPointInfo oldPoint = points[oldSegment];
				PathPointInfo newPoint = points[segment];
				// When entering a segment that changes position lerp, steering or animation, or
				// that is the last point, the actor snaps exactly onto that point. That way the
				// next segment's parameters start from its own position, and the interpolated
				// overshoot is discarded.
				if (segment > oldSegment && (newPoint.SkipPosLerp != oldPoint.SkipPosLerp || newPoint.DoSteering != oldPoint.DoSteering || segment == points.Count - 1 || newPoint.Animation != oldPoint.Animation))
				{
					distTravelled = pathNodes.GetDistanceToPoint(segment);
					position = newPoint.Position;
				}
				else
				{
					// Otherwise the length is clamped to the path end and turned back into a
					// distance for the next frame.
					float lengthToPoint = points.GetLengthToPoint(points.Count - 1);
					if (lengthTravelled > lengthToPoint)
					{
						lengthTravelled = lengthToPoint;
					}
					distTravelled = pathNodes.LengthToDistance(points, lengthTravelled);
					position = lerpedPosition;
				}
				if (p0.DoSteering)
				{
					// Steering faces a point further along the path by at least 0.4 or half the
					// agent radius. For example, a radius of 1.2 looks 0.6 ahead, clamped to the
					// end of the path.
					float lookAhead = Mathf.Max(0.4f, AgentNavSettings.AgentRadius * 0.5f);
					float lookAheadDistance = distTravelled + lookAhead;
					float endDistance = pathNodes[pathNodes.Count - 1].CumulativeDistance;
					if (lookAheadDistance > endDistance)
					{
						lookAheadDistance = endDistance;
					}
					float lookAheadLength = pathNodes.DistanceToLength(points, lookAheadDistance);
					Vector3 lookAheadDir = points.LerpInPoints(lookAheadLength, out var _, out var _) - position;
					if (lookAheadDir.sqrMagnitude > 0.0001f)
					{
						facing = lookAheadDir;
					}
				}
			}
			else
			{
				// In-place turn: the clip's turn angle scales the turn time. Needing 45° from a
				// 90° clip of 1 second gives a ratio of 0.5 and a duration of 0.5 s. segLerp then
				// grows by delta/0.5 per frame, and the segment advances once it passes 1.
				float clipTurnAngle = ai.AbsoluteAngleDegrees;
				if (Mathf.Abs(clipTurnAngle) > 0.001f && GetFacingLerpVectors(points, segment, out var f0, out var f1))
				{
					float turnRatio = PhoenixPoint.Tactical.Levels.PathProcessors.PathProcessorUtils.AngleMagnitudeBetweenVectors(f0, f1) / clipTurnAngle;
					// A zero point normal falls back to world up, so the slerp has a valid
					// reference axis.
					Vector3 normal = ((p0.Normal != Vector3.zero) ? p0.Normal : Vector3.up);
					Quaternion fromRotation = Quaternion.LookRotation(f0);
					Quaternion toRotation = Quaternion.LookRotation(f1);
					Vector3 turnFacing = fromRotation.SlerpWithReferenceUp(toRotation, segLerp, normal) * Vector3.forward;
					if (turnFacing.sqrMagnitude > 0.0001f)
					{
						facing = turnFacing;
					}
					float turnDuration = ai.Duration * turnRatio;
					// A duration below 1e-5 completes the turn in one step instead of dividing by
					// a near-zero value.
					segLerp += ((turnDuration < 1E-5f) ? 1f : ((float)Timing.Delta / turnDuration));
					if (segLerp > 1f)
					{
						segment++;
					}
				}
			}
		}
		else
		{
			// Advances past the point so that ExecutePoints' end-of-path check ends the loop.
			segment++;
			Debug.LogError("Unhandled path point info.");
			p0.Print();
		}
	}

	private void GetAccelerationParams(List<PathPointInfo> points, int prevSegment, int currSegment, out float speed, out float acceleration)
	{
		// Acceleration is set to 0 and speed is the current clip's AnimInfo speed, which is 1 when
		// no info exists. ExecutePoints therefore re-reads the clip speed every frame.
		_ = points[currSegment];
		acceleration = 0f;
		speed = GetCurrentAnimSpeed();
	}

	private void HandleDebugPause(List<PathPointInfo> points, int segment)
	{
		// Reports go through Debug.LogError together with the point and its AnimInfo. OnStepOut
		// matches points that carry a "ShootStepout" int parameter, and OnClimb matches points
		// with a ClimbUp or ClimbDown trigger.
		if (DebugPause == DebugPauseEvent.None)
		{
			return;
		}
		PathPointInfo pathPointInfo = points[segment];
		switch (DebugPause)
		{
		case DebugPauseEvent.OnSegment:
			Debug.LogError($"segment: {segment} =====================");
			pathPointInfo.Print();
			PrintAnimInfo(points, segment);
			break;
		case DebugPauseEvent.OnClimb:
			if (pathPointInfo.Triggers != null && (pathPointInfo.Triggers.Contains("ClimbUp") || pathPointInfo.Triggers.Contains("ClimbDown")))
			{
				Debug.LogError($"climb segment: {segment} =====================");
				pathPointInfo.Print();
				PrintAnimInfo(points, segment);
			}
			break;
		case DebugPauseEvent.OnStepOut:
		{
			PathIntParam[] intParams = pathPointInfo.IntParams;
			if (intParams == null)
			{
				break;
			}
			for (int i = 0; i < intParams.Length; i++)
			{
				if (intParams[i].Name == "ShootStepout")
				{
					Debug.LogError($"step out segment: {segment} =====================");
					pathPointInfo.Print();
					PrintAnimInfo(points, segment);
				}
			}
			break;
		}
		}
	}

	private void SetPlanarFacing(Vector3 facing)
	{
		// Flattens the facing to the XZ plane. Zero or purely vertical vectors leave the rotation
		// unchanged, and rotations within 1e-5 of the current forward are skipped.
		facing.y = 0f;
		if (facing.sqrMagnitude > 0.0001f)
		{
			facing = facing.normalized;
			if ((facing - TacticalActor.transform.forward).sqrMagnitude > 1E-05f)
			{
				TacticalActor.SetForward(facing.normalized);
			}
		}
	}

	/// <summary>
	/// Keeps the vertical component and aligns up to the surface normal. The model's vertical
	/// offset is applied only when the facing is long enough to use.
	/// </summary>
	private void Set3dFacing(Vector3 facing, Vector3 normal, float verticalOffset)
	{
		if (facing.sqrMagnitude > 0.0001f)
		{
			facing = facing.normalized;
			if ((facing - TacticalActor.transform.forward).sqrMagnitude > 1E-05f)
			{
				TacticalActor.SetForward(facing.normalized, normal);
			}
			Actor.SetModelYOffset(verticalOffset);
		}
	}

	private void SetPositionIfDelta(Vector3 pos)
	{
		if ((TacticalActor.Pos - pos).sqrMagnitude > 1E-05f)
		{
			SetPosition(pos);
		}
	}

	/// <summary>
	/// Computes the union of the world bounds of visible addons' solid colliders. Colliders on this
	/// component's own GameObject and on the selection layer are left out. The ±99999 sentinels are
	/// replaced by the first collider; the method returns false when none qualified.
	/// </summary>
	public bool GetAABB(out Vector3 center, out Vector3 min, out Vector3 max)
	{
		bool result = false;
		max = new Vector3(-99999f, -99999f, -99999f);
		min = new Vector3(99999f, 99999f, 99999f);
		foreach (Addon addon in TacticalActor.AddonsManager.RootAddon)
		{
			if (!addon.IsVisible)
			{
				continue;
			}
			foreach (Collider addonCollider in addon.GetAllComponents<Collider>())
			{
				if (addonCollider.isTrigger || !(addonCollider.gameObject != base.gameObject) || addonCollider.gameObject.layer == UnityLayers.Selection.Index)
				{
					continue;
				}
				Vector3 colliderMin = addonCollider.bounds.min;
				Vector3 colliderMax = addonCollider.bounds.max;
				for (int i = 0; i < 3; i++)
				{
					min[i] = Mathf.Min(min[i], colliderMin[i]);
					max[i] = Mathf.Max(max[i], colliderMax[i]);
				}
				result = true;
			}
		}
		center = (min + max) / 2f;
		return result;
	}

	private void TriggerWindowBreak(Vector3 center, Vector3 min, Vector3 max)
	{
		// Half extents are a quarter of the AABB size, so only panes well inside the actor's body
		// are hit. Each destructable under a tagged pane takes 100 damage along the actor's
		// forward. Any break marks the actor Located to all factions once.
		Collider[] overlaps = Physics.OverlapBox(center, (max - min) / 2f * 0.5f, Quaternion.identity, UnityLayers.BlockingAll, QueryTriggerInteraction.Ignore);
		bool brokeWindow = false;
		foreach (Collider collider in overlaps)
		{
			if (!collider.CompareTag("WindowPane"))
			{
				continue;
			}
			DestructableBase[] destructables = collider.GetComponentsInChildren<DestructableBase>();
			foreach (DestructableBase destructableBase in destructables)
			{
				destructableBase.ApplyDamage(center, TacticalActor.transform.forward, 100f);
				brokeWindow = true;
				Debug.Log($"{TacticalActor} broke window {destructableBase}");
			}
		}
		if (brokeWindow)
		{
			TacticalFactionVision.IncrementKnownCounterToAll(TacticalActor, KnownState.Located, 1, true);
		}
	}

	public static Vector3 GetDoorsTestBoxExtents(Vector3 min, Vector3 max)
	{
		// Half extents are at least 0.75 per axis, so small actors still reach doors. For example,
		// an AABB of 1×2×1 gives (0.75, 1, 0.75).
		return Vector3.Max((max - min) / 2f, Vector3.one * 0.75f);
	}

	private bool GetOverlappingDoors(Vector3 center, Vector3 min, Vector3 max, out SlidingDoor[] doors)
	{
		Vector3 boxHalfExtents = GetDoorsTestBoxExtents(min, max);
		List<SlidingDoor> doorList = new List<SlidingDoor>();
		Collider[] overlaps = Physics.OverlapBox(center, boxHalfExtents, Quaternion.identity, UnityLayers.Objects);
		foreach (Collider collider in overlaps)
		{
			// The door component is looked up from the parent, so a collider on any child of the
			// door counts.
			SlidingDoor door = collider.gameObject.GetComponentInParent<SlidingDoor>();
			if ((bool)door)
			{
				doorList.Add(door);
			}
		}
		doors = doorList.ToArray();
		return doors.Length != 0;
	}

	private void TriggerDoorOpen(Vector3 center, Vector3 min, Vector3 max)
	{
		if (GetOverlappingDoors(center, min, max, out var doors))
		{
			foreach (SlidingDoor slidingDoor in doors)
			{
				slidingDoor.Open(this, false);
				TacticalFactionVision.IncrementKnownCounterToAll(TacticalActor, KnownState.Located, 1, true);
			}
		}
	}

	private void SetTriggerOverwatch(bool shouldTriggerOverwatch)
	{
		if (shouldTriggerOverwatch)
		{
			_triggerOverwatch.IncRef();
		}
		else
		{
			_triggerOverwatch.DecRef();
		}
	}

	private void UpdateActorTransformFromPathSample(PathPointInfo pi, Vector3 pos, Vector3 facing)
	{
		// Order per frame: move, face, then overwatch. Window and door checks come last so they
		// use the bounds at the new position.
		SetPositionIfDelta(pos);
		if (TacticalNavDef.SurfaceFacing)
		{
			Set3dFacing(facing, pi.Normal, pi.VerticalOffset);
		}
		else
		{
			SetPlanarFacing(facing);
		}
		if (_triggerOverwatch)
		{
			TacticalLevel.TriggerOverwatch(TacticalActor);
		}
		if (GetAABB(out var center, out var min, out var max))
		{
			TriggerWindowBreak(center, min, max);
			TriggerDoorOpen(center, min, max);
		}
	}

	/// <summary>
	/// Coroutine that plays the point list. On entering each segment, it applies the point's
	/// animator parameters and waits a frame so the animator can react. It optionally waits for the
	/// point's clip, sets NavSpeed (the point's AnimSpeed, or 1 when that is not positive), and
	/// resets the turn lerp. It then calls onSegChange with the current point and the next one,
	/// which is null on the last segment. Each frame it checks for stop requests, samples the path
	/// and applies the transform.
	/// </summary>
	public IEnumerator<NextUpdate> ExecutePoints(List<global::Base.Levels.PathNode> pathNodes, List<PathPointInfo> points, Action<PathPointInfo, PathPointInfo> onSegChange = null, bool consumeAP = false)
	{
		if (PrintPathPoints)
		{
			Debug.LogError("Path");
			foreach (PathPointInfo point in points)
			{
				point.Print();
			}
		}
		float distTravelled = 0f;
		int numPoints = points.Count;
		int prevSegment = -1;
		int segment = 0;
		CurrentPointInfoSegment = segment;
		float acceleration = 0f;
		float segmentLerp = 0f;
		PathPointInfo segPoint;
		while (true)
		{
			// Final point: applies its parameters, optionally waits for its clip, then places the
			// actor at its position and facing and leaves the loop.
			if (segment >= numPoints - 1)
			{
				segPoint = points[numPoints - 1];
				SetAnimatorParamsForPoint(segPoint);
				GetTransformFromSeg(points, segment, out var pos, out var facing);
				if (segPoint.ShouldWaitForAnimation())
				{
					yield return Timing.Call(WaitForAnimation(segPoint.Animation));
				}
				UpdateActorTransformFromPathSample(segPoint, pos, facing);
				break;
			}
			if (segment > prevSegment)
			{
				segPoint = points[segment];
				SetAnimatorParamsForPoint(segPoint);
				yield return NextUpdate.NextFrame;
				if (segPoint.ShouldWaitForAnimation())
				{
					yield return Timing.Call(WaitForAnimation(segPoint.Animation));
				}
				TacticalActor.Animator.SetFloat("NavSpeed", (segPoint.AnimSpeed > 0f) ? segPoint.AnimSpeed : 1f);
				GetAccelerationParams(points, prevSegment, segment, out CurrentSpeed, out acceleration);
				HandleDebugPause(points, segment);
				prevSegment = segment;
				segmentLerp = 0f;
				if (onSegChange != null)
				{
					PathPointInfo nextSegPoint = null;
					if (segment < numPoints - 1)
					{
						nextSegPoint = points[segment + 1];
					}
					onSegChange(segPoint, nextSegPoint);
				}
			}
			else
			{
				yield return NextUpdate.NextFrame;
				// The segment must never move backward; if it did, it is pushed forward by one so
				// the loop still progresses.
				if (segment < prevSegment)
				{
					Debug.LogError("Segments cannot decrease when lerping on a path.");
					int nextSegment = segment + 1;
					segment = nextSegment;
					CurrentPointInfoSegment = nextSegment;
				}
			}
			if (CheckStopRequest(points, segment))
			{
				break;
			}
			if (!(acceleration > 0f))
			{
				CurrentSpeed = GetCurrentAnimSpeed();
			}
			else
			{
				CurrentSpeed = CurrentSpeed + acceleration * Timing.Delta;
			}
			SamplePath(pathNodes, points, CurrentSpeed, ref distTravelled, ref segmentLerp, ref segment, out var position, out var sampledFacing);
			CurrentPointInfoSegment = segment;
			UpdateActorTransformFromPathSample(points[segment], position, sampledFacing);
		}
		if (consumeAP)
		{
			// Stopped before the last segment. The actor is snapped via MoveAbility and its
			// distance replaces the sampled one, so the AP charge matches the final position.
			if (points.Count - segment > 1)
			{
				MoveAbility ability = Actor.GetAbility<MoveAbility>();
				if (ability != null)
				{
					if (ability.SnapPointAndDistance(TacticalActor.Pos, out var snappedPos, out var distance))
					{
						distTravelled = distance;
						UpdateActorTransformFromPathSample(points[segment], snappedPos, TacticalActor.transform.forward);
					}
					else
					{
						Debug.LogWarning("TacticalDemolitionComponent: Interrupt failed to snap gracefully.");
					}
				}
			}
			// For example, 6 units travelled with a factor of 2 subtracts 3 AP.
			TacticalActor.CharacterStats.ActionPoints.Subtract(distTravelled / DistanceToAPFactor);
		}
	}

	protected void TryClearTravelAnimatorParams()
	{
		if (NavigationSettings.ClearAnimatorParamsWhenDone)
		{
			PathProcessorUtils.SetNullNavParams(Animator);
		}
	}

	protected override IEnumerator<NextUpdate> NavigateRoutine(PlayingAction action)
	{
		// Disables carving first so the actor's own obstacle does not block its path, unless the
		// settings skip this.
		if (!NavigationSettings.SkipUncarveOnStart)
		{
			yield return Timing.Call(NavObstacleEnable(enable: false));
		}
		TacticalPathRequest pr = (TacticalPathRequest)CurrentPath;
		// Waits through every animator transition, with an extra frame after each one, and logs
		// the clips involved. Path sampling depends on reading a stable current clip.
		while (Animator.IsInTransition(0))
		{
			AnimatorClipInfo currentClipInfo = Animator.GetCurrentAnimatorClipInfo(0).FirstOrDefault();
			AnimatorClipInfo nextClipInfo = Animator.GetNextAnimatorClipInfo(0).FirstOrDefault();
			Debug.Log(string.Format("{0} navigation waiting for Animator to stabilize. Frame: {1}\n", base.name, Time.frameCount) + "Clips: " + currentClipInfo.clip?.name + " -> " + nextClipInfo.clip?.name + "\nFirst Processor: " + ((pr.PathProcessors.Count != 0) ? pr.PathProcessors[0].GetType().Name : "No processors?") + "\n", this);
			while (Animator.IsInTransition(0))
			{
				yield return NextUpdate.NextFrame;
			}
			yield return NextUpdate.NextFrame;
		}
		// Demolition is switched off on segments whose endpoints differ in height by more than 1
		// unit, such as climbs. It is restored to its state at start on other segments and on the
		// last one.
		TacticalDemolitionComponent demolitionComponent = TacticalActor.GetComponent<TacticalDemolitionComponent>();
		Action<PathPointInfo, PathPointInfo> onSegChange = null;
		if (demolitionComponent != null)
		{
			bool isDemolitionEnabled = demolitionComponent.IsEnabled;
			onSegChange = delegate(PathPointInfo point, PathPointInfo nextPoint)
			{
				if (nextPoint == null)
				{
					demolitionComponent.SetEnabled(isDemolitionEnabled);
				}
				else if (Mathf.Abs(Vector3.Dot(point.Position - nextPoint.Position, Vector3.up)) > 1f)
				{
					demolitionComponent.SetEnabled(enabled: false);
				}
				else
				{
					demolitionComponent.SetEnabled(isDemolitionEnabled);
				}
			};
		}
		yield return Timing.Call(ExecutePoints(pr.Path, pr.PointInfos, onSegChange, NavigationSettings.CostsAPToActor));
		TryClearTravelAnimatorParams();
		Animator.ResetTrigger("Reaction");
		if (NavigationSettings.SnapToGridOnFinish)
		{
			SetPositionIfDelta(TacticalMap.SnapXZToGrid(TacticalActor.Pos));
		}
		if (!NavigationSettings.SkipCarveOnEnd)
		{
			yield return Timing.Call(NavObstacleEnable(ShouldCarveNavMesh));
		}
		// Optionally holds the coroutine until the level no longer has this actor as its overwatch
		// target.
		if (NavigationSettings.WaitForBeingOverwatchTarget)
		{
			while (TacticalLevel.OverwatchTarget == TacticalActor)
			{
				yield return NextUpdate.NextFrame;
			}
		}
		// No stop reason was set by the end, so the path completed normally.
		if (StopReason == StopReason.None)
		{
			StopReason = StopReason.DestinationReached;
		}
	}

	protected override void OnNavigateStart(PlayingAction action)
	{
		base.OnNavigateStart(action);
		// These two changes are reversed in OnNavigateEnd under the same settings checks.
		if (NavigationSettings.TriggerOverwatch)
		{
			SetTriggerOverwatch(shouldTriggerOverwatch: true);
		}
		if (NavigationSettings.UpdateNavigationPerceptionRange && NavigationSettings.OverrideNavigationPerceptionRange >= 0f)
		{
			TacticalActor.CharacterStats.Perception.AddStatModification(GetPerceptionModification(NavigationSettings.OverrideNavigationPerceptionRange));
		}
	}

	protected override void OnNavigateEnd(PlayingAction action)
	{
		TryClearTravelAnimatorParams();
		if (NavigationSettings.SnapToGridOnFinish)
		{
			SetPositionIfDelta(TacticalMap.SnapXZToGrid(TacticalActor.Pos));
		}
		if (!NavigationSettings.SkipCarveOnEnd && NavObstacle != null)
		{
			NavObstacle.SetEnabled(ShouldCarveNavMesh);
		}
		if (NavigationSettings.UpdateNavigationPerceptionRange && NavigationSettings.OverrideNavigationPerceptionRange >= 0f)
		{
			// Removal is by source, which is TacticalNavDef, so every perception modification from
			// this def is removed. The 0 value passed here is not used for that.
			TacticalActor.CharacterStats.Perception.RemoveStatModificationsWithSource(GetPerceptionModification(0f).Source);
		}
		if (NavigationSettings.TriggerOverwatch)
		{
			SetTriggerOverwatch(shouldTriggerOverwatch: false);
		}
		base.OnNavigateEnd(action);
		// Reset after the base end call, so GetCurrentNavLink returns null from then on.
		CurrentPointInfoSegment = -1;
		TacticalLevel.ActorFinishedMoving(TacticalActor);
	}

	protected override void CalculatePath(Vector3 dst)
	{
		TacticalPathRequest currentTacPath = CurrentTacPath;
		currentTacPath.Clear();
		currentTacPath.Src = TacticalActor.Pos;
		currentTacPath.Dst = dst;
		// Floor snapping is disabled by passing no layers when SnapPathToFloor is off.
		currentTacPath.FloorLayers = ((!SnapPathToFloor) ? UnityLayers.None : FloorLayers);
		currentTacPath.FloorSnapDistance = ValidPositionDelta();
		// Path length is capped at the actor's MaxMoveRange only when the settings ask for it;
		// otherwise it is unlimited.
		currentTacPath.MaxPathLength = (currentTacPath.NavigationSettings.LimitPathLength ? TacticalActor.MaxMoveRange : float.PositiveInfinity);
		currentTacPath.Calculate();
		if (NavigationParent != null)
		{
			// With a navigation parent, the computed path is moved into that parent's local space.
			currentTacPath.Transform(NavigationParent.worldToLocalMatrix);
		}
	}

	public override void Navigate(Vector3 dst)
	{
		Navigate(dst, NavigationSettings.Defaults);
	}

	public void Navigate(Vector3 dst, NavigationSettings settings)
	{
		// Settings are stored on the request before navigating, because CalculatePath and
		// NavigationSettings read them from there.
		CurrentTacPath.NavigationSettings = settings;
		base.Navigate(dst);
		// If the first call leaves a valid path with no nodes, navigation is requested once more
		// with the same destination.
		if (CurrentPath.Status != PathStatus.Invalid && CurrentPath.Path.Count == 0)
		{
			base.Navigate(dst);
		}
	}

	public override IEnumerator<NextUpdate> Face(Vector3 forward, bool alignActorToTerrain, bool instant)
	{
		yield return Timing.Call(FaceIn3d(forward, alignActorToTerrain, instant, Vector3.zero));
	}

	public IEnumerator<NextUpdate> Face(Vector3 forward, bool instant = false)
	{
		bool surfaceFacing = TacticalNavDef.SurfaceFacing;
		Vector3 up = Vector3.zero;
		if (surfaceFacing)
		{
			float _;
			// With surface facing, up is the average nav normal within the agent radius around the
			// actor, and forward is turned to follow that surface.
			up = TacticalActor.Map.GetAverageNavNormalInArea(TacticalActor.Pos, TacticalActor.TacticalNav.AgentNavSettings.AgentRadius, TacticalActor.TacticalNav.NavAreas, out _);
			forward = global::Base.Utils.Maths.Utl.Get3dDirectionForSurface(forward, up);
		}
		yield return Timing.Call(FaceIn3d(forward, surfaceFacing, instant, up));
	}

	public IEnumerator<NextUpdate> FaceIn3d(Vector3 forward, bool alignActorToTerrain, bool instant, Vector3 up)
	{
		// A zero forward vector cannot be normalized, so the coroutine logs an error and exits
		// without turning.
		if (forward.sqrMagnitude < 1E-05f)
		{
			Debug.LogError("Zero forward vector in the Face coroutine.");
			yield break;
		}
		Vector3 currentForward = TacticalActor.transform.forward;
		Vector3 targetForward = (alignActorToTerrain ? forward : new Vector3(forward.x, 0f, forward.z)).normalized;
		// Instant requests, or targets within 1e-4 of the current forward, are applied directly
		// with no animation.
		if (instant || global::Base.Utils.Maths.Utl.Equals(currentForward, targetForward, 0.0001f))
		{
			TacticalActor.SetForward(targetForward, up);
			yield break;
		}
		IsExecutingFacing = true;
		// Clears IsExecutingFacing even if the scheduler stops this coroutine early. It is also
		// called directly after a normal finish.
		Action<IUpdateable> deactivateFacing = delegate
		{
			IsExecutingFacing = false;
		};
		TimingScheduler.CurrentScheduler.CurrentUpdateable.OnStop += deactivateFacing;
		// Turn animations are used when the actor supports them and the angle passes
		// AngleAllowsTurnInPlace with 10. The resulting points run through ExecutePoints as nodes
		// with zero cumulative distance.
		if (TacticalActor.UsesTurnAnimations() && PathProcessorUtils.AngleAllowsTurnInPlace(currentForward, targetForward, 10f))
		{
			if (PathProcessorUtils.GetTurnInPlacePoints(TacticalActor, TacticalActor.Pos, currentForward, targetForward, -1, out var points, true))
			{
				yield return NextUpdate.NextFrame;
				while (Animator.IsInTransition(0))
				{
					yield return NextUpdate.NextFrame;
				}
				List<global::Base.Levels.PathNode> path = points.Select((PathPointInfo p) => (global::Base.Levels.PathNode)new NavMeshPathNode
				{
					Position = p.Position,
					CumulativeDistance = 0f
				}).ToList();
				yield return Timing.Call(ExecutePoints(path, new List<PathPointInfo>(points)));
				while (Animator.IsInTransition(0))
				{
					yield return NextUpdate.NextFrame;
				}
			}
		}
		else if (alignActorToTerrain)
		{
			yield return Timing.Call(NoAnimsFace(currentForward, targetForward, TacticalActor.transform.up, up));
		}
		else
		{
			yield return Timing.Call(NoAnimsFace(currentForward, targetForward));
		}
		TimingScheduler.CurrentScheduler.CurrentUpdateable.OnStop -= deactivateFacing;
		deactivateFacing(null);
	}

	public IEnumerator<NextUpdate> FaceWithLerpOnly(Vector3 forward, bool ignoreY, Vector3 up)
	{
		Vector3 currentForward = TacticalActor.transform.forward;
		Vector3 targetForward = (ignoreY ? new Vector3(forward.x, 0f, forward.z) : forward).normalized;
		if (ignoreY)
		{
			yield return Timing.Call(NoAnimsFace(currentForward, targetForward));
		}
		else
		{
			yield return Timing.Call(NoAnimsFace(currentForward, targetForward, TacticalActor.transform.up, up));
		}
	}

	/// <summary>
	/// FacingLerp grows by 6 times delta, so a turn takes about 1/6 second regardless of angle. The
	/// frame that reaches 1 sets the exact target and stops. When n0 is given, up is slerped as
	/// well, and n1 is expected too.
	/// </summary>
	private IEnumerator<NextUpdate> NoAnimsFace(Vector3 f0, Vector3 f1, Vector3? n0 = null, Vector3? n1 = null)
	{
		FacingLerp = 0f;
		while (true)
		{
			FacingLerp += (float)Timing.Delta * 6f;
			Vector3 forward = Vector3.Slerp(f0, f1, FacingLerp);
			if (n0.HasValue)
			{
				Vector3 up = Vector3.Slerp(n0.Value, n1.Value, FacingLerp);
				TacticalActor.SetForward(forward, up);
			}
			else
			{
				TacticalActor.SetForward(forward);
			}
			if (FacingLerp >= 1f)
			{
				break;
			}
			yield return NextUpdate.NextFrame;
		}
	}

	public IEnumerator<NextUpdate> NavigateAndWaitUntilFinished(Vector3 dst, NavigationSettings settings)
	{
		// Waits for any map update to finish, so the path is calculated on current map data.
		while (TacticalMap.IsMapUpdateInProgress)
		{
			yield return NextUpdate.NextFrame;
		}
		Navigate(dst, settings);
		yield return global::Base.Core.Timing.Current.Call(WaitUntilFinished());
	}

	public override PathRequest CreatePathRequest()
	{
		return new TacticalPathRequest(TacticalActor)
		{
			FloorLayers = ((!SnapPathToFloor) ? UnityLayers.None : FloorLayers),
			FloorSnapDistance = ValidPositionDelta(),
			NavCostFactorFuncs = new TacticalNavCostFactorFuncs(TacticalActor)
		};
	}

	protected override void StartNavigation()
	{
		// Clears any earlier stop reason so it cannot interrupt the new navigation.
		StopReason = StopReason.None;
		base.StartNavigation();
	}

	public override void CancelNavigation()
	{
		if (StopReason == StopReason.None)
		{
			StopReason = StopReason.NavigationCanceled;
		}
		base.CancelNavigation();
	}

	public void ForceCancelWhenPossible()
	{
		// Unlike StopWhenPossible, this overwrites any reason already set.
		StopReason = StopReason.NavigationCanceled;
	}

	public virtual void StopWhenPossible(StopReason reason, bool enforceCancel = false)
	{
		if (StopReason == StopReason.None)
		{
			StopReason = reason;
		}
	}

	public IEnumerator<NextUpdate> StopAndWaitUntilStopped(StopReason reason)
	{
		StopWhenPossible(reason);
		// Returns once the component reports it is no longer navigating. The stop takes effect at
		// the first segment whose interrupt mask accepts the reason.
		while (IsNavigating)
		{
			yield return NextUpdate.NextFrame;
		}
	}

	public static float ExtendRangeWithNavAgentRadius(float range, TacticalActorBase actor)
	{
		if (actor.NavigationComponent != null)
		{
			float agentRadius = actor.NavigationComponent.AgentNavSettings.AgentRadius;
			// Only radii above 0.5 extend the range. For example, range 10 with radius 1 gives 11,
			// while radius 0.4 leaves it at 10.
			if (agentRadius > 0.5f)
			{
				range += agentRadius;
			}
		}
		return range;
	}

	protected global::Base.Entities.Statuses.StatModification GetPerceptionModification(float value)
	{
		// The delta is the target minus the current perception, so the Add modification brings
		// perception to the target value. For example, a perception of 20 with an override of 5
		// gives −15.
		float perceptionDelta = -((float)TacticalActor.CharacterStats.Perception - value);
		return new global::Base.Entities.Statuses.StatModification(global::Base.Entities.Statuses.StatModificationType.Add, StatModificationTarget.Perception.ToString(), perceptionDelta, TacticalNavDef, perceptionDelta);
	}
}
