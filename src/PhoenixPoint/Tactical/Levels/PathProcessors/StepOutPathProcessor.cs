/*
 * Turns a short path into a step-out-to-shoot move: the first segment gets a step-out clip facing
 * along the path, the last gets a wait-for-overwatch point facing the shot, and middle segments
 * add nothing. The side comes from which side of the target's cover direction the path heads.
 * GetStepoutDistance reports the root-motion length of the same clip choice, or infinity when the
 * clip or its info is missing.
 */
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public class StepOutPathProcessor : TacticalPathProcessor
	{
		private TacticalAbilityTarget _shootData;

		public StepOutPathProcessor(TacticalAbilityTarget shootData)
		{
			_shootData = shootData;
		}

		/// <summary>
		/// rightStepout true selects clips.StepOutLeft, the same pairing Process uses, so the
		/// distance matches the clip that Process plays.
		/// </summary>
		public static float GetStepoutDistance(TacticalActor actor, Weapon weapon, bool rightStepout)
		{
			SharedData shared = GameUtl.Game().GetComponent<SharedData>();
			TacActorStepInOutClips clips = actor.ActorAnimActions.GetWeaponStepInOutAnimations(weapon);
			AnimationClip clip = rightStepout ? clips.StepOutLeft : clips.StepOutRight;
			if (!clip)
			{
				PathProcessorUtils.RegisterProblem(typeof(StepOutPathProcessor), actor, weapon.WeaponDef, rightStepout.ToString());

				// we may not care too much whether the routine was successful - the animation data can be blank, but it's technically still "working".
				return float.PositiveInfinity;
			}

			if (!shared.AnimationInfos.GetAnimInfo(actor.Animator.gameObject, clip, out AnimInfo clipInfo))
			{
				Debug.LogError("Failed to find stepout animation " + clip.name + " for weapon: " + weapon.WeaponDef.name, actor);

				// we may not care too much whether the routine was successful - the animation data can be blank, but it's technically still "working".
				return float.PositiveInfinity;
			}

			// Length of the clip's root offset as recorded in the shared animation info.
			return clipInfo.Offset.magnitude;
		}


		/// <summary>
		/// Needs a non-empty Path and a selected weapon. Each call handles one segment and advances
		/// it by one. With a single path point, segment 0 is also the last, but only the first
		/// branch runs.
		/// </summary>
		protected override bool Process(ref int segment)
		{
			Vector3 dir = (Path[Path.Count - 1].Position - Path[0].Position).normalized;
			WeaponDef weaponDef = Actor.Equipments.SelectedWeapon.WeaponDef;
			// Points to the right of the cover direction: for a cover direction of (0,0,1), up
			// crossed with it gives (1,0,0), so a path heading toward +x steps out right.
			Vector3 stanceNormal = Vector3.Cross(Vector3.up, _shootData.CoverDirection);
			bool rightStepout = Vector3.Dot(dir, stanceNormal) > 0;

			if (segment == 0)
			{
				TacActorStepInOutClips clips = Actor.ActorAnimActions.GetWeaponStepInOutAnimations(Actor.Equipments.SelectedWeapon);
				AnimationClip clip = rightStepout ? clips.StepOutLeft : clips.StepOutRight;
				if (!clip)
				{
					RegisterProblem(weaponDef, rightStepout.ToString());
				}
				// A missing clip is reported and replaced by the run-forward animation, so the
				// point is still added.
				PathRequest.AddPathPointInfo(new PathPointInfo
				{
					Animation = clip ? clip : GetRunForwardAnim(Actor),
					Facing = dir,
					Position = Path[segment].Position,
					IntParams = PathProcessorUtils.GetShootParams(rightStepout ? ShootSegmentType.StepOutRight : ShootSegmentType.StepOutLeft),
					OriginalSegmentIndex = segment
				});
			}
			else if (segment == Path.Count - 1)
			{
				PathRequest.AddPathPointInfo(new PathPointInfo
				{
					Animation = null, // Waits avoid setting animation
					Facing = PathProcessorUtils.GetFacingAtShootPoint(Actor, Path[segment].Position, _shootData),
					Position = Path[segment].Position,
					IntParams = PathProcessorUtils.GetShootParams(ShootSegmentType.WaitForOverwatch),
					OriginalSegmentIndex = segment
				});
			}

			++segment;
			return true;
		}
	}
}
