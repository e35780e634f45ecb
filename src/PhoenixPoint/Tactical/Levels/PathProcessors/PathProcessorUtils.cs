/*
 * Builds the animator integer parameter sets and path points that drive a tactical actor's travel
 * animations: sprint start, loop, skid and stop, turn-in-place sequences, aim and peek
 * transitions, and facing turns. Each parameter set is NullTravelParams with TravelType and one
 * segment-type parameter given new values, and each path point pairs such a set with a clip,
 * position, facing, surface normal and interrupt mask. The turn helpers compare facings through
 * dot products against cosine thresholds and GetPlanarTurnDot to pick left or right clips, and
 * GetTurnInPlacePoints builds on GetTurnInPlaceLoop. RegisterProblem keeps a static set of
 * warnings already logged so each combination warns once.
 */
using System;
using System.Collections.Generic;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Common.Core;
using Base.Defs;
using UnityEngine;
using UnityEngine.AI;
using Base.Core;
using Base.Utils.Maths;
using UnityEngine.Events;
using System.Linq;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public static class PathProcessorUtils
	{
		/// <summary>
		/// Zero for TravelType, every segment-type parameter and CoverType. It is the template read
		/// by CreateTravelParams, SetNullNavParams writes it to the animator, and the cap points of
		/// GetTurnInPlacePoints carry it to return the animator to idle.
		/// </summary>
		public static readonly PathIntParam[] NullTravelParams = new PathIntParam[]
		{
			new PathIntParam { Name="TravelType", Value=0 },
			new PathIntParam { Name="SprintSegmentType", Value=0 },
			new PathIntParam { Name="DropSegmentType", Value=0 },
			new PathIntParam { Name="ClimbSegmentType", Value=0 },
			new PathIntParam { Name="MountSegmentType", Value=0 },
			new PathIntParam { Name="ShootSegmentType", Value=0 },
			new PathIntParam { Name="TurnInPlaceSegmentType", Value=0 },
			new PathIntParam { Name="AimSegmentType", Value=0 },
			new PathIntParam { Name = "CoverType", Value = 0 },
		};

		/// <summary>
		/// Writes each entry with Animator.SetInteger, in array order.
		/// </summary>
		private static void SetParams(Animator animator, PathIntParam[] prms)
		{
			foreach (var p in prms)
			{
				animator.SetInteger(p.Name, p.Value);
			}
		}

		public static void SetShootParams(Animator animator, ShootSegmentType segType)
		{
			SetParams(animator, GetShootParams(segType));
		}

		public static void SetAimParams(Animator animator, AimSegmentType segType)
		{
			SetParams(animator, GetAimParams(segType));
		}

		public static void SetNullNavParams(Animator animator)
		{
			SetParams(animator, NullTravelParams);
		}

		/// <summary>
		/// Example: GetClimbParams(s) yields TravelType = (int)TravelType.Climb and
		/// ClimbSegmentType = (int)s, while every other name in NullTravelParams keeps its value
		/// there. An unknown name still returns the array with TravelType set, and only logs an
		/// error.
		/// </summary>
		private static PathIntParam[] CreateTravelParams(TravelType travelType, string name, int val)
		{
			var prms = (PathIntParam[])NullTravelParams.Clone();
			bool foundParam = false;
			for (int i = 0; i < prms.Length; ++i)
			{
				if (prms[i].Name == "TravelType")
				{
					prms[i].Value = (int)travelType;
				}
				else if (prms[i].Name == name)
				{
					prms[i].Value = val;
					foundParam = true;
				}
			}
			// foundParam tracks only the named parameter; TravelType is matched by its own branch
			// and never counts.
			if (!foundParam)
				Debug.LogError("CreateTravelParams: Can't find animator param named " + name);
			return prms;
		}

		public static PathIntParam[] GetClimbParams(ClimbSegmentType segType)
		{
			return CreateTravelParams(TravelType.Climb, "ClimbSegmentType", (int)segType);
		}

		public static PathIntParam[] GetMountParams(MountSegmentType segType)
		{
			return CreateTravelParams(TravelType.Mount, "MountSegmentType", (int)segType);
		}

		public static PathIntParam[] GetDropParams(DropSegmentType segType)
		{
			return CreateTravelParams(TravelType.DropDown, "DropSegmentType", (int)segType);
		}

		public static PathIntParam[] GetShootParams(ShootSegmentType segType)
		{
			return CreateTravelParams(TravelType.Shoot, "ShootSegmentType", (int)segType);
		}
		public static PathIntParam[] GetAimParams(AimSegmentType segType)
		{
			return CreateTravelParams(TravelType.Aim, "AimSegmentType", (int)segType);
		}

		/// <summary>
		/// True only if some entry has exactly this name and this value; the string argument holds
		/// a parameter name such as "SprintSegmentType".
		/// </summary>
		private static bool HasParam(PathIntParam[] prms, string travelType, int segType)
		{
			foreach (var p in prms)
			{
				if (p.Name == travelType && p.Value == segType)
					return true;
			}
			return false;
		}

		public static bool HasSprintParam(PathIntParam[] prms, SprintSegmentType segType)
		{
			return HasParam(prms, "SprintSegmentType", (int)segType);
		}

		public static bool HasAimParam(PathIntParam[] prms, AimSegmentType segType)
		{
			return HasParam(prms, "AimSegmentType", (int)segType);
		}

		public static PathIntParam[] GetSprintParams(SprintSegmentType segType)
		{
			return CreateTravelParams(TravelType.Sprint, "SprintSegmentType", (int)segType);
		}
		public static PathIntParam[] GetTurnInPlaceParams(TurnInPlaceSegmentType segType)
		{
			return CreateTravelParams(TravelType.TurnInPlace, "TurnInPlaceSegmentType", (int)segType);
		}
		/// <summary>
		/// Shares the TurnInPlaceSegmentType parameter with GetTurnInPlaceParams and differs only
		/// in TravelType.AimedTurn, which GetAimAndPeekTurnPoint selects for turns made while
		/// aiming.
		/// </summary>
		public static PathIntParam[] GetAimedTurnParams(TurnInPlaceSegmentType segType)
		{
			return CreateTravelParams(TravelType.AimedTurn, "TurnInPlaceSegmentType", (int)segType);
		}

		/// <summary>
		/// Keys built by RegisterProblem; a key being present means that warning was already
		/// logged.
		/// </summary>
		private static HashSet<string> _missingAnimationsRegister = new HashSet<string>();

		/// <summary>
		/// Registers a log about missing (required) animations for a given travel processor in the Animator Controller.
		/// </summary>
		public static void RegisterProblem(Type type, TacticalActor actor, BaseDef animationsDef, string hint = "")
		{
			// The key joins processor type, actor name, def name and hint, so a repeat of the same
			// combination adds no second warning.
			string message = type.Name + actor.name + animationsDef.name + hint;
			if (!_missingAnimationsRegister.Contains(message))
			{
				Debug.LogWarning("Processor " + type.Name + " is missing some animations in " + animationsDef.name + ", used to process actor " + actor.name + " path.\n" + hint, animationsDef);
				_missingAnimationsRegister.Add(message);
			}
		}

		/// <summary>
		/// Determine 1-d comparison between forward directions.
		/// </summary>
		/// <returns> -1 if the second direction is to the right of the first.
		/// 0 if both are parallel
		/// 1 if the second direction is to the left of the first</returns>
		/// <param name="f0">First forward dir</param>
		/// <param name="f1">Second forward dir</param>
		public static int GetPlanarTurnDot(Vector3 f0, Vector3 f1)
		{
			// Determine cross product to see which direction the turn in place should look like.
			Vector3 Normal = new Vector3(-1.0f * f0.z, 0.0f, f0.x);
			// Normal is f0 rotated 90 degrees in the XZ plane, so f1.y never affects the result.
			// Example: f0 = (0,0,1) gives Normal = (-1,0,0), and f1 = (-1,0,0) gives Dot = 1,
			// returning 1.
			Vector3 Cross = f1;

			float Dot = Vector3.Dot(Cross, Normal);
			// Squaring folds both signs into one test: |Dot| below about 0.00316 returns 0, which
			// covers f1 pointing the same way as f0 or the opposite way.
			if ((Dot * Dot) < 0.00001f)
				return 0;

			return Dot > 0.0f ? 1 : -1;
		}

		/// <summary>
		/// Returns a normalized direction in 2-d or a NaN vector if endPoint is the same as startPoint
		/// </summary>
		public static Vector3 GetPlanarFacing(Vector3 startPoint, Vector3 endPoint)
		{
			Vector3 dirInWorld = endPoint - startPoint;
			Vector3 facing = new Vector3(dirInWorld.x, 0.0f, dirInWorld.z);
			// The threshold is on the squared length, so points less than 0.01 apart horizontally,
			// including purely vertical moves, give NaN.
			return ((facing.sqrMagnitude < 0.0001f) ? Utl.Vector3NaN : facing.normalized);
		}

		/// <summary>
		/// Returns a normalized direction in 3-d or a NaN vector if endPoint is the same as startPoint
		/// </summary>
		public static Vector3 Get3dFacing(Vector3 startPoint, Vector3 endPoint)
		{
			Vector3 dirInWorld = endPoint - startPoint;
			return ((dirInWorld.sqrMagnitude < 0.0001f) ? Utl.Vector3NaN : dirInWorld.normalized);
		}

		/// <summary>
		/// With SurfaceFacing set, the normal is averaged over the agent radius and the same call
		/// supplies the vertical offset; otherwise the normal is zero and the offset stays 0.
		/// Steering is off for the start clip.
		/// </summary>
		public static PathPointInfo GetSprintStartPoint(Vector3 position, Vector3 initialFacing, int segment, AnimationClip clip, StopReason stopReason,
			SprintSegmentType segType, TacticalActor tacticalActor)
		{
			float yOffset = 0;
			Vector3 normal = tacticalActor.TacticalNav.TacticalNavDef.SurfaceFacing
				? tacticalActor.Map.GetAverageNavNormalInArea(position, tacticalActor.TacticalNav.AgentNavSettings.AgentRadius, tacticalActor.TacticalNav.NavAreas, out yOffset)
				: Vector3.zero;
			var startPoint = new PathPointInfo
			{
				Animation = clip,
				Position = position,
				ValidInterruptMask = stopReason,
				Facing = initialFacing,
				Normal = normal,
				VerticalOffset = yOffset,
				DoSteering = false,
				IntParams = GetSprintParams(segType),
				OriginalSegmentIndex = segment,
			};
			return startPoint;
		}

		/// <summary>
		/// Unlike the start point, Facing is left unset and steering is on by default, so the loop
		/// follows the path; normal and offset are sampled the same way.
		/// </summary>
		public static PathPointInfo GetSprintLoopPoint(Vector3 position, int segment, TacticalActor actor, AnimationClip clip, StopReason stopReason, SprintSegmentType segType, bool steer = true)
		{
			float yOffset = 0;
			Vector3 normal = actor.TacticalNav.TacticalNavDef.SurfaceFacing
				? actor.Map.GetAverageNavNormalInArea(position, actor.TacticalNav.AgentNavSettings.AgentRadius, actor.TacticalNav.NavAreas, out yOffset)
				: Vector3.zero;
			return new PathPointInfo
			{
				Animation = clip,
				Position = position,
				ValidInterruptMask = stopReason,
				DoSteering = steer,
				Normal = normal,
				VerticalOffset = yOffset,
				IntParams = GetSprintParams(segType),
				OriginalSegmentIndex = segment,
			};
		}

		public static PathPointInfo GetSprintSkidPoint(Vector3 position, int skid, Vector3 facing, int segment, TacticalActor actor)
		{	// skid > 0 => left, else right
			// Skid points carry no normal or vertical offset and accept every stop reason as an
			// interrupt.
			OneShotTurn skids = actor.ActorAnimActions.ActiveNavigationClips.Skids;
			AnimationClip clip;
			SprintSegmentType segType;
			if (skid > 0)
			{
				clip = skids.Left;
				segType = SprintSegmentType.SkidLeft;
			}
			else
			{
				clip = skids.Right;
				segType = SprintSegmentType.SkidRight;
			}
			return new PathPointInfo
			{
				Animation = clip,
				Position = position,
				ValidInterruptMask = StopReason.All,
				DoSteering = false,
				Facing = facing,
				IntParams = GetSprintParams(segType),
				OriginalSegmentIndex = segment
			};
		}

		/// <summary>
		/// The normal and offset come from the caller rather than from a map query, so the caller
		/// decides the surface alignment of the stop.
		/// </summary>
		public static PathPointInfo GetSprintStopPoint(Vector3 position, Vector3 facing, Vector3 normal, float yOffset, int segment, AnimationClip clip, StopReason stopReason,
			SprintSegmentType segType)
		{
			return new PathPointInfo
			{
				Animation = clip,
				Position = position,
				ValidInterruptMask = stopReason,
				DoSteering = false,
				Facing = facing,
				Normal = normal,
				VerticalOffset = yOffset,
				IntParams = GetSprintParams(segType),
				OriginalSegmentIndex = segment,
			};
		}
		/// <summary>
		/// Returns true if the actor clips are partially prepared. A partial sequence leaves out either the start or stop clip.
		/// </summary>
		public static bool UsesPartialTurnSequenceAnims(TacticalActor actor)
		{
			TurnAnimationSequence turnClips = actor.ActorAnimActions.ActiveNavigationClips.TurnSequence;

			// Partial means HasAllAnimations is false but both loop clips are set, using Unity's
			// object truth test.
			return !UsesFullTurnSequenceAnims(actor) && turnClips.LeftLoop && turnClips.RightLoop;
		}

		public static bool UsesFullTurnSequenceAnims(TacticalActor actor)
		{
			return actor.ActorAnimActions.ActiveNavigationClips.TurnSequence.HasAllAnimations;
		}

		public static bool UsesTurnAnimations(this TacticalActor actor)
		{
			// True when either the full turn sequence or at least both loop clips are available.
			return UsesPartialTurnSequenceAnims(actor) || UsesFullTurnSequenceAnims(actor);
		}

		/// <summary>
		/// Returns true if the angle between the facings is larger than minAngle degrees.
		/// </summary>
		public static bool AngleAllowsTurnInPlace(Vector3 oldFacing, Vector3 newFacing, float minAngle = 10.0f)
		{
			// Assumes unit vectors. Example with minAngle 10: cos(10°) ≈ 0.985, so facings 12
			// degrees apart (dot ≈ 0.978) allow a turn and facings 8 degrees apart do not.
			return Vector3.Dot(oldFacing, newFacing) < Mathf.Cos(minAngle * Mathf.Deg2Rad);
		}
		
		/// <summary>
		/// Gets a turn direction between vectors.
		/// </summary>
		/// <returns>0 if the angle between the vectors is below minAngleDegrees or higher than maxAngleDegress, otherwise some surface direction (see GetPlanarTurnDot).</returns>
		public static int RequiresTurn(Vector3 thisFacing, Vector3 nextFacing, float minAngleDegrees = 0, float maxAngleDegrees = 180)
		{
			// With the default limits, only unit facings that are identical (dot ≥ 1) or exactly
			// opposite (dot ≤ -1) return 0. Example with limits 10 and 170: facings 60 degrees
			// apart give dot 0.5, which lies between cos 10° and cos 170°, so the planar direction
			// is returned.
			float dot = Vector3.Dot(thisFacing, nextFacing);
			// if below the lower limit
			if (dot >= Mathf.Cos(minAngleDegrees * Mathf.Deg2Rad))
				return 0;

			// check higher limit
			if (dot <= Mathf.Cos(maxAngleDegrees * Mathf.Deg2Rad))
				return 0;

			return GetPlanarTurnDot(thisFacing, nextFacing);
		}

		//  - duplicate of GetTurnInPlacePoints except it implies only the looping anims
		public static bool GetTurnInPlaceLoop(TacticalActor actor, Vector3 pos, Vector3 oldFacing, Vector3 newFacing,
			int segment, Vector3 surfaceN, float yAdjustment, out AnimInfo loopInfo, out PathPointInfo[] points)
		{
			var animationInfos = actor.SharedData.AnimationInfos;
			TurnAnimationSequence turnClips = actor.ActorAnimActions.ActiveNavigationClips.TurnSequence;
			// Both loop clips must have animation info on this actor's animator, even though only
			// one is placed in the points.
			if (animationInfos.GetAnimInfo(actor.Animator.gameObject, turnClips.LeftLoop, out var leftInfo)
				&& animationInfos.GetAnimInfo(actor.Animator.gameObject, turnClips.RightLoop, out var rightInfo))
			{
				int planarTurnDot = PathProcessorUtils.GetPlanarTurnDot(oldFacing, newFacing);
				// Parallel or opposite facings give 0, and the left loop is used by default.
				int yawDirection = planarTurnDot == 0 ? 1 : planarTurnDot;
				loopInfo = yawDirection > 0 ? leftInfo : rightInfo;

				var newPoints = new List<PathPointInfo>();

				// The first loop point keeps the old facing and carries the turn-in-place
				// parameters; the extra point below carries no IntParams.
				newPoints.Add(new PathPointInfo
				{
					SkipPosLerp = true,
					Animation = loopInfo.Clip,
					Position = pos,
					Normal = surfaceN,
					VerticalOffset = yAdjustment,
					IntParams = GetTurnInPlaceParams(yawDirection > 0 ? TurnInPlaceSegmentType.LeftLoop : TurnInPlaceSegmentType.RightLoop),
					Facing = oldFacing,
					ValidInterruptMask = StopReason.None,
					OriginalSegmentIndex = segment
				});

				// Reassigns only the local copy of newFacing, so the caller's target facing is
				// unaffected. Example: oldFacing (0,0,1) crossed with up gives (-1,0,0), 90
				// degrees to the left, matching the left loop chosen for the 0 case.
				newFacing = Vector3.Cross(oldFacing, Vector3.up).normalized;

				// only occurs if the two facings are close to being exactly 180 degrees apart. an extra point is added to the initial turn to orient the actor properly.
				if (planarTurnDot == 0)
				{
					newPoints.Add(new PathPointInfo
					{
						SkipPosLerp = true,
						Animation = loopInfo.Clip,
						Position = pos,
						Normal = surfaceN,
						VerticalOffset = yAdjustment,
						Facing = newFacing,
						ValidInterruptMask = StopReason.None,
						OriginalSegmentIndex = segment
					});
				}

				points = newPoints.ToArray();
				return true;
			}
			else
			{
				// The out parameter must be assigned on failure; it takes whatever the failed
				// lookup left in leftInfo.
				loopInfo = leftInfo;
				points = null;
				return false;
			}
		}

		/// <summary>
		/// Returns the turning points, which consists of:
		/// - start transition, from idle to loop
		/// - loop
		/// - stop transition, from loop to idle
		/// </summary>
		/// <returns>False if the animator controller does not have required interstate functions.</returns>
		public static bool GetTurnInPlacePoints(TacticalActor actor, Vector3 pos, Vector3 oldFacing, Vector3 newFacing,
			int segment, out PathPointInfo[] points, bool setCapPoint = true)
		{
			// points stays null on every failure path.
			points = null;
			TurnAnimationSequence turnClips = actor.ActorAnimActions.ActiveNavigationClips.TurnSequence;
			var animations = actor.SharedData.AnimationInfos;
			var animator = actor.Animator;
			var newPoints = new List<PathPointInfo>();
			// Do the trans clips in the beginning and the end.
			float yAdjustment = 0;
			// Sampled once and shared by every point of the turn, so the whole turn keeps one
			// surface alignment.
			Vector3 surfaceNorm = (actor.TacticalNav.TacticalNavDef.SurfaceFacing
				? actor.Map.GetAverageNavNormalInArea(pos, actor.TacticalNav.AgentNavSettings.AgentRadius,
					actor.TacticalNav.NavAreas, out yAdjustment)
				: Vector3.zero);
			// Full sequence: start clip, loop points, stop clip facing newFacing, and an optional
			// cap. If the start or stop lookup fails, it does not fall back to loop-only points
			// but reaches the error at the end.
			if (UsesFullTurnSequenceAnims(actor))
			{
				AnimInfo startClipInfo, stopClipInfo;
				if (animations.GetAnimInfo(animator.gameObject, turnClips.Start, out startClipInfo)
					&& animations.GetAnimInfo(animator.gameObject, turnClips.Stop, out stopClipInfo))
				{
					newPoints.Add(new PathPointInfo
					{
						Animation = startClipInfo.Clip,
						Position = pos,
						Normal = surfaceNorm,
						VerticalOffset = yAdjustment,
						IntParams = GetTurnInPlaceParams(TurnInPlaceSegmentType.Start),
						ValidInterruptMask = StopReason.None,
						OriginalSegmentIndex = segment
					});

					AnimInfo loopInfo;
					PathPointInfo[] loopPoints;
					if (GetTurnInPlaceLoop(actor, pos, oldFacing, newFacing, segment, surfaceNorm, yAdjustment, out loopInfo,
						out loopPoints))
					{
						newPoints.AddRange(loopPoints);

						newPoints.Add(new PathPointInfo
						{
							Animation = stopClipInfo.Clip,
							Position = pos,
							Facing = newFacing,
							Normal = surfaceNorm,
							VerticalOffset = yAdjustment,
							IntParams = GetTurnInPlaceParams(TurnInPlaceSegmentType.Stop),
							ValidInterruptMask = StopReason.None,
							OriginalSegmentIndex = segment,
						});

						// The cap point has no animation; its NullTravelParams zero every travel
						// parameter after the stop clip.
						if (setCapPoint)
						{
							newPoints.Add(new PathPointInfo
							{	// Add a cap point to make sure the actor's animator is set to idle state.
								Position = pos,
								Facing = newFacing,
								Normal = surfaceNorm,
								VerticalOffset = yAdjustment,
								IntParams = NullTravelParams,
								ValidInterruptMask = StopReason.None,
								OriginalSegmentIndex = segment,
							});
						}

						points = newPoints.ToArray();
						return true;
					}
				}
			}
			else
			{
				// Without the start / stop clips only the loop animations are used.
				AnimInfo loopInfo;
				PathPointInfo[] loopPoints;
				// Loop-only sequence: the final facing newFacing is carried only by the cap point,
				// so with setCapPoint false the last point faces oldFacing or the perpendicular
				// direction set in GetTurnInPlaceLoop.
				if (GetTurnInPlaceLoop(actor, pos, oldFacing, newFacing, segment, surfaceNorm, yAdjustment, out loopInfo,
						 out loopPoints))
				{
					newPoints.AddRange(loopPoints);
					if (setCapPoint)
					{
						newPoints.Add(new PathPointInfo
						{	// Add a cap point to make sure the actor's animator is set to idle state.
							Position = pos,
							Facing = newFacing,
							Normal = surfaceNorm,
							VerticalOffset = yAdjustment,
							IntParams = NullTravelParams,
							ValidInterruptMask = StopReason.None,
							OriginalSegmentIndex = segment,
						});
					}

					points = newPoints.ToArray();
					return true;
				}
			}

			// Reached whenever any required clip lookup fails, in either branch.
			Debug.LogError("Failed to get turn animations from the Animator controller of " + actor);
			return false;
		}
		
		/// <summary>
		/// LookRotation turns each direction into a rotation, so the result is the unsigned angle
		/// in degrees, from 0 to 180.
		/// </summary>
		public static float AngleMagnitudeBetweenVectors(Vector3 v0, Vector3 v1)
		{
			// Angle takes a quaternion as an arg, as opposed to a direction
			Quaternion dirQ0 = Quaternion.LookRotation(v0);
			Quaternion dirQ1 = Quaternion.LookRotation(v1);
			return Quaternion.Angle(dirQ0, dirQ1);
		}

		public static float SignedAngleDegreesBetweenVectors(Vector3 v0, Vector3 v1)
		{
			Vector3 cross = Vector3.Cross(v0, v1);
			// Example: v0 = (0,0,1) and v1 = (1,0,0) give a cross of (0,1,0), so the result is
			// +90. Parallel vectors give a cross y of 0 and count as positive.
			float crossSign = (cross.y >= 0) ? 1.0f : -1.0f;
			return crossSign * AngleMagnitudeBetweenVectors(v0, v1);
		}

		public static Vector3 GetFacingAtShootPoint(TacticalActor actor, Vector3 shootPoint, TacticalAbilityTarget abilityTarget)
		{
			Vector3 facing;
			Weapon selWeap = actor.Equipments.SelectedWeapon;

			// Without a weapon, the actor faces the target's working position directly, flattened
			// to the XZ plane.
			if (selWeap == null)
			{
				facing = (abilityTarget.GetWorkingPosition() - shootPoint);
				facing.y = 0;
				return facing.normalized;
			}
			// With a weapon, the aim point comes from the weapon's target position for the shot
			// origin at this point, so the facing matches where the shot will go rather than the
			// target's centre. A target straight above gives a zero vector, which Unity's
			// normalized leaves as zero.
			Vector3 shotOrigin = actor.TacticalPerception.GetShotOrigin(selWeap, shootPoint, abilityTarget);
			facing = selWeap.TargetPosition(abilityTarget, shotOrigin) - shootPoint;
			facing.y = 0;

			return facing.normalized;
		}

		// Character width thresholds
		public static bool ShouldTurnInPlaceBeforeSprint(TacticalActor actor)
		{
			// Inclusive threshold: a radius of exactly 1.0 turns in place before sprinting, and
			// 0.99 does not.
			return actor.TacticalNav.AgentNavSettings.AgentRadius >= 1.0f;
		}

		private static bool GetAimAndPeekTurnPoint(TacticalActor actor, bool right, int segment, OneShotTurn turnAnims, TurnInPlaceSegmentType segType, out PathPointInfo pt, bool aimedTurn = false)
		{
			// Both one-shot clips must be present; the point starts from the actor's current
			// position and forward, so the clip's root motion does the turning.
			if (turnAnims.HasAllAnimations)
			{
				AnimationClip clip = right ? turnAnims.Right : turnAnims.Left;

				pt = new PathPointInfo
				{
					Animation = clip,
					Position = actor.Pos,
					Facing = actor.transform.forward,
					IntParams = aimedTurn ? GetAimedTurnParams(segType) : GetTurnInPlaceParams(segType),
					ValidInterruptMask = StopReason.None,
					OriginalSegmentIndex = segment
				};
				return true;
			}

			pt = null;
			return false;
		}
		
		/// <summary>
		/// Returns false when the shoot action lacks full aim clips, or when a plain aim is
		/// requested while already in the aim loop and no turn point is added. Sets alreadyAimed
		/// and returns true with points still null when the requested peek side is already starting
		/// or looping. Otherwise it fills points with an optional turn, an optional transition and
		/// a final loop point.
		/// </summary>
		public static bool GetAimOrPeekPathPoints(TacticalActor actor, CoverPose pose, int segment, out List<PathPointInfo> points, out bool alreadyAimed, IdleAbility.Peek PeekPose)
		{
			points = null;
			alreadyAimed = false;

			// Animator state names on layer 0 tell whether the actor is already aiming or peeking.
			bool AimLoop = actor.Animator.GetCurrentAnimatorStateInfo(0).IsName("Aim Loop") ||
			               actor.Animator.GetCurrentAnimatorStateInfo(0).IsName("Fire Wait");

			bool PeekRightLoop = actor.Animator.GetCurrentAnimatorStateInfo(0).IsName("Peek Right Loop") ||
			                     actor.Animator.GetCurrentAnimatorStateInfo(0).IsName("Peek Right Start");

			bool PeekLeftLoop = actor.Animator.GetCurrentAnimatorStateInfo(0).IsName("Peek Left Loop") ||
			                    actor.Animator.GetCurrentAnimatorStateInfo(0).IsName("Peek Left Start");

			bool StartOrLoopPeek = PeekRightLoop || PeekLeftLoop;

			// aiming is true only if the actor is already in the aim loop, and a peek request
			// clears it below; it picks the aimed one-shot turns and suppresses the transition
			// clip.
			bool aiming = AimLoop;
			Weapon weap = actor.Equipments.SelectedWeapon;
			TacActorShootAnimActionDef animActionShoot = actor.ActorAnimActions.GetAnimAction<TacActorShootAnimActionDef>(TacActorShootAnimActionDef.MakeContext(actor, weap, null, default(Vector3), null));
			if (animActionShoot.Aim == null || !animActionShoot.Aim.HasAllAnimations)
			{
				return false;
			}

			Vector3 facingForward = actor.transform.forward; // we use this to determine that the soldier needs to do a 180-degree turn to face the target.
			Vector3 facingTarget = facingForward;
			Vector3 turnCheckDir = pose.DirToTarget;

			bool PeekRight = PeekPose == IdleAbility.Peek.Right;

			AnimationClip transition;
			AnimationClip peekloop;

			AimSegmentType tType;
			AimSegmentType tType2;

			bool IsNormalAimingState = PeekPose == IdleAbility.Peek.None;

			if (IsNormalAimingState)
			{
				transition = animActionShoot.Aim.Start;
				peekloop = animActionShoot.Aim.Loop;

				tType = AimSegmentType.AimStart;
				tType2 = AimSegmentType.AimLoop;
			}
			else
			{
				aiming = false;
				// A peek turns toward the pose's face direction instead of the direction to the
				// target.
				turnCheckDir = pose.FaceDir;

				transition = PeekRight ? animActionShoot.PeekRight.Start : animActionShoot.PeekLeft.Start;
				peekloop = PeekRight ? animActionShoot.PeekRight.Loop : animActionShoot.PeekLeft.Loop;

				tType = PeekRight ? AimSegmentType.PeekOutRightStart : AimSegmentType.PeekOutLeftStart;
				tType2 = PeekRight ? AimSegmentType.PeekOutRightLoop : AimSegmentType.PeekOutLeftLoop;

				if (PeekRightLoop && PeekRight)
				{
					alreadyAimed = true;
					return true;
				}

				if (PeekLeftLoop && !PeekRight)
				{
					alreadyAimed = true;
					return true;
				}
			}

			Vector3 AdditionalOffsetDir = Vector3.zero;

			points = new List<PathPointInfo>();

			// now let's assess whether the actor needs to do a subsequent turn animation.
			float turnCheck = Vector3.Dot(facingForward, turnCheckDir);

			float lt90 = -2.0f;
			float lt180 = -2.0f;

			Vector3 StanceNormal = Vector3.Cross(facingForward, Vector3.up);
			// StanceNormal points to the left of forward, so a negative dot means the check
			// direction lies to the right.
			bool turnRight = (Vector3.Dot(turnCheckDir, StanceNormal)) < 0.0f;

			if (turnCheck < lt90)
			{
				if (GetAimAndPeekTurnPoint(actor, turnRight, segment, aiming ? animActionShoot.AimedTurn180 : animActionShoot.Turn180,
					turnRight ? TurnInPlaceSegmentType.LeftOneShot180 : TurnInPlaceSegmentType.RightOneShot180, out var pointInfo180, aiming))
				{
					// Add another point to it to ensure rootmotion goes towards the direction we want.
					points.Add(pointInfo180);

					// Example: with forward (0,0,1), StanceNormal is (-1,0,0), so a right turn
					// gives an offset of (0.01,0,0), tilting the transition facing slightly toward
					// the turn side.
					AdditionalOffsetDir = ((turnRight ? -1.0f : 1.0f) * StanceNormal.normalized) * 0.01f;

					facingTarget = turnCheckDir;
				}
				else
				{
					Debug.LogError(string.Format("Trying to do 180 turn in peeking/aiming, but the animations are not supplied for {0}.", actor), actor);
				}
			}
			else if (turnCheck < lt180)
			{
				if (GetAimAndPeekTurnPoint(actor, turnRight, segment, aiming ? animActionShoot.AimedTurn90 : animActionShoot.Turn90,
					turnRight ? TurnInPlaceSegmentType.LeftOneShot90 : TurnInPlaceSegmentType.RightOneShot90, out var pointInfo90, aiming))
				{
					points.Add(pointInfo90);

					facingTarget = turnCheckDir;
				}
				else
				{
					Debug.LogError(string.Format("Trying to do 90 turn in peeking/aiming, but the animations are not supplied for {0}.", actor), actor);
				}
			}
			else if (IsNormalAimingState && AimLoop)
				return false;

			// && binds tighter than ||, so the transition is added when not aiming, or when a
			// plain aim is requested while the actor is in a peek state.
			if (!aiming || StartOrLoopPeek && IsNormalAimingState)
			{
				points.Add(new PathPointInfo
				{
					Animation = transition,
					Position = actor.Pos,
					Facing = facingTarget + AdditionalOffsetDir,
					RefreshIKTarget = true,
					IntParams = GetAimParams(tType),
					ValidInterruptMask = StopReason.None,
					OriginalSegmentIndex = segment
				});
			}

			// The loop point is always last and faces turnCheckDir: the target direction for
			// aiming, the face direction for peeking.
			points.Add(new PathPointInfo
			{
				Animation = peekloop,
				Position = actor.Pos,
				Facing = turnCheckDir,
				IntParams = GetAimParams(tType2),
				ValidInterruptMask = StopReason.None,
				OriginalSegmentIndex = segment
			});

			return true;
		}

		// do a constant turn animation. we assume that we're going to turn ~AROUND~ 180 degrees in order to get where we want.
		public static bool GetAnimatedFacePathPoints(TacticalActor actor, Vector3 targetFacing, int segment, List<PathPointInfo> points)
		{
			// Appends to the caller's list and returns false before adding anything when the
			// needed clips are missing.
			Weapon weap = actor.Equipments.SelectedWeapon;
			TacActorShootAnimActionDef animActionShoot = actor.ActorAnimActions.GetAnimAction<TacActorShootAnimActionDef>(TacActorShootAnimActionDef.MakeContext(actor, weap, null, default(Vector3), null));

			// need to ensure that these animations, at the very least, exist, otherwise use the defaults.
			OneShotTurn Turn90 = animActionShoot.Turn90;
			OneShotTurn Turn180 = animActionShoot.Turn180;

			if (!Turn90.HasAllAnimations || !Turn180.HasAllAnimations)
			{
				// try and get default sequence animations.
				TurnAnimationSequence turnClips = actor.ActorAnimActions.ActiveNavigationClips.TurnSequence;

				if (turnClips.LeftLoop == null || turnClips.RightLoop == null)
					return false;

				// Without full one-shot turns, both turn sizes fall back to the left and right
				// loop clips of the turn sequence.
				Turn90 = new OneShotTurn() { Left = turnClips.LeftLoop, Right = turnClips.RightLoop };
				Turn180 = Turn90;
			}

			Vector3 facingForward = actor.transform.forward;

			float turnCheck = Vector3.Dot(facingForward, targetFacing);
			// cos 150° ≈ -0.866 and cos 60° = 0.5. Turns wider than 150 degrees use the 180 clips,
			// turns between 60 and 150 degrees use the 90 clips, and narrower turns add only the
			// final point.
			float lt90 = Mathf.Cos(150.0f * Mathf.Deg2Rad);
			float lt180 = Mathf.Cos(60.0f * Mathf.Deg2Rad);
			Vector3 StanceNormal = Vector3.Cross(facingForward, Vector3.up);

			// As in GetAimOrPeekPathPoints, StanceNormal points left, so a negative dot marks a
			// target facing on the right.
			bool turnRight = (Vector3.Dot(targetFacing, StanceNormal)) < 0.0f;

			if (turnCheck < lt90)
			{
				if (GetAimAndPeekTurnPoint(actor, turnRight, segment, Turn180, 
					turnRight ? TurnInPlaceSegmentType.LeftOneShot180 : TurnInPlaceSegmentType.RightOneShot180, out var pointInfo))
				{
					points.Add(pointInfo);
				}
				else
				{
					return false;
				}
			}
			else if (turnCheck < lt180)
			{
				if (GetAimAndPeekTurnPoint(actor, turnRight, segment, Turn90,
					turnRight ? TurnInPlaceSegmentType.LeftOneShot90 : TurnInPlaceSegmentType.RightOneShot90, out var pointInfo))
				{
					points.Add(pointInfo);
				}
				else
				{
					return false;
				}
			}

			// The final point sets the exact target facing with no clip or parameters, and
			// IgnoreCurrentAnim is true, so it settles whatever rotation the one-shot clip left.
			points.Add(new PathPointInfo()
			{
				Animation = null,
				Position = actor.Pos,
				Facing = targetFacing,
				IntParams = null,
				ValidInterruptMask = StopReason.None,
				OriginalSegmentIndex = segment,
				IgnoreCurrentAnim = true
			});

			return true;
		}
	}
}
