/*
 * Path processor that turns the actor toward a shot target before firing. It acts on the first
 * segment only and adds no travel. It computes a horizontal direction to where the selected weapon
 * aims, tilted to the averaged nav surface when the nav def uses surface facing. It then tries a
 * full turn-in-place sequence, then an animated facing sequence. Failing both, it adds two bare
 * points at the same position: one keeping the current facing and one facing the target. Every
 * call consumes exactly one segment and returns true.
 */
using System.Collections.Generic;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public class FireStartProcessor : TacticalPathProcessor
	{
		private TacticalAbilityTarget _shootData;

		public FireStartProcessor(TacticalAbilityTarget shootData)
		{
			_shootData = shootData;
		}

		/// <summary>
		/// The shot origin is computed as if standing at pos. The vector to the weapon's target
		/// position is flattened to XZ, so a target straight above yields a zero direction.
		/// </summary>
		private static Vector3 GetTargetDir(TacticalActor actor, Vector3 pos, TacticalAbilityTarget shootData)
		{
			Weapon selectedWeapon = actor.Equipments.SelectedWeapon;
			Vector3 shotOrigin = actor.TacticalPerception.GetShotOrigin(selectedWeapon, pos, shootData, null);
			Vector3 toTarget = selectedWeapon.TargetPosition(shootData, shotOrigin) - pos;
			return new Vector3(toTarget.x, 0f, toTarget.z).normalized;
		}

		protected override bool Process(ref int segment)
		{
			// Later segments are consumed without adding points.
			if (segment == 0)
			{
				List<PathPointInfo> pathPointInfos = new List<PathPointInfo>();
				_ = Actor.Equipments.SelectedWeapon;
				Vector3 position = Path[segment].Position;
				Vector3 targetDir = GetTargetDir(Actor, position, _shootData);
				Vector3 normal = Vector3.zero;
				bool surfaceFacing = Actor.TacticalNav.TacticalNavDef.SurfaceFacing;
				float yAdjustment = 0f;
				if (surfaceFacing)
				{
					// The surface normal is averaged around the actor's current position within
					// its agent radius, and yAdjustment receives the matching height offset.
					normal = Actor.Map.GetAverageNavNormalInArea(Actor.Pos, Actor.TacticalNav.AgentNavSettings.AgentRadius, Actor.TacticalNav.NavAreas, out yAdjustment);
					targetDir = Base.Utils.Maths.Utl.Get3dDirectionForSurface(targetDir, normal);
				}
				bool turnAdded = false;
				// The turn-in-place branch requires full turn sequence animations and an angle
				// allowed under the 10° threshold. It adds its own points directly.
				if (PathProcessorUtils.UsesFullTurnSequenceAnims(Actor) && PathProcessorUtils.AngleAllowsTurnInPlace(Actor.transform.forward, targetDir, 10f) && PathProcessorUtils.GetTurnInPlacePoints(Actor, position, Actor.transform.forward, targetDir, segment, out var points))
				{
					PathRequest.AddPathPointInfos(points);
					turnAdded = true;
				}
				if (!turnAdded)
				{
					if (!PathProcessorUtils.GetAnimatedFacePathPoints(Actor, targetDir, segment, pathPointInfos))
					{
						// First point keeps the present facing, with the actor's up as normal when
						// surface facing is on.
						pathPointInfos.Add(new PathPointInfo
						{
							Position = position,
							Facing = Actor.transform.forward,
							Normal = (surfaceFacing ? Actor.transform.up : Vector3.zero),
							VerticalOffset = yAdjustment,
							IntParams = null,
							OriginalSegmentIndex = segment
						});
						pathPointInfos.Add(new PathPointInfo
						{
							Position = position,
							Facing = targetDir,
							Normal = normal,
							VerticalOffset = yAdjustment,
							IntParams = null,
							OriginalSegmentIndex = segment
						});
					}
					PathRequest.AddPathPointInfos(pathPointInfos);
				}
			}
			// Advancing on every call keeps the base class's consistency check satisfied.
			segment++;
			return true;
		}
	}
}
