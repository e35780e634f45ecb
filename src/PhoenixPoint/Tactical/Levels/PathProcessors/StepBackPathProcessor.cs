/*
 * Path processor for stepping back out of cover after a shot. It picks a left or right step from
 * which side of the cover direction the whole path runs. It plays the equipment's matching step-in
 * clip at the first point and faces back along the path at the last.
 */
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public class StepBackPathProcessor : TacticalPathProcessor
	{
		private TacticalAbilityTarget _shootData;

		private Equipment _equipment;

		public StepBackPathProcessor(TacticalAbilityTarget shootData, Equipment equipment)
		{
			_equipment = equipment;
			_shootData = shootData;
		}

		protected override bool Process(ref int segment)
		{
			// Uses the overall direction from first to last path point, not the current segment.
			Vector3 pathDir = Vector3.Normalize(Path[Path.Count - 1].Position - Path[0].Position);
			Vector3 coverSide = Vector3.Cross(Vector3.up, _shootData.CoverDirection);
			// Cross(up, cover) points to the right of the cover direction, so a negative dot means
			// the path heads left.
			bool stepLeft = Vector3.Dot(pathDir, coverSide) < 0f;
			TacActorStepInOutClips weaponStepInOutAnimations = Actor.ActorAnimActions.GetWeaponStepInOutAnimations(_equipment);
			AnimationClip animationClip = (stepLeft ? weaponStepInOutAnimations.StepInLeft : weaponStepInOutAnimations.StepInRight);
			// A missing clip is only reported, and the first point is still added with no
			// animation.
			if (!animationClip)
			{
				RegisterProblem(_equipment.EquipmentDef, stepLeft.ToString());
			}
			if (segment == 0)
			{
				PathRequest.AddPathPointInfo(new PathPointInfo
				{
					Animation = animationClip,
					Facing = PathProcessorUtils.GetFacingAtShootPoint(Actor, Path[segment].Position, _shootData),
					Position = Path[segment].Position,
					IntParams = PathProcessorUtils.GetShootParams(stepLeft ? ShootSegmentType.StepBackLeft : ShootSegmentType.StepBackRight),
					OriginalSegmentIndex = segment
				});
			}
			else if (segment == Path.Count - 1)
			{
				// The last point faces opposite the path direction, back toward the start.
				// Segments between the first and last add no points.
				PathRequest.AddPathPointInfo(new PathPointInfo
				{
					Animation = null,
					Facing = -pathDir,
					Position = Path[segment].Position,
					OriginalSegmentIndex = segment
				});
			}
			segment++;
			return true;
		}
	}
}
