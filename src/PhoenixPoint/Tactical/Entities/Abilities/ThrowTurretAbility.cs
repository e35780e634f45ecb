/*
 * A turret deployment that throws the turret along a parabolic arc. Targets from the base
 * deployment are filtered first. For each one, the target dummy is posed at the throw event of the
 * ability's animation, facing the target, and its gun-point slot gives the launch point. The arc
 * is then traced with a blocking physics cast that ignores the thrower, and only unobstructed
 * targets are kept. On execution, an in-air visual flies the arc from the real actor's gun point
 * and is destroyed on arrival.
 */
using Base.Core;
using Base.Entities;
using Base.Levels;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

public class ThrowTurretAbility : DeployTurretAbility
{
	public ThrowTurretAbilityDef ThrowActorAbilityDef => base.BaseDef as ThrowTurretAbilityDef;

	public override int DisplayPriority
	{
		get
		{
			if (!RequiredAbilitiesSatisfied())
			{
				// -1 when the required abilities are not satisfied, instead of the base priority.
				return -1;
			}
			return base.DisplayPriority;
		}
	}

	/// <summary>
	/// Runs the full trajectory filtering in GetTargets, but Any stops at the first unobstructed
	/// target.
	/// </summary>
	public override bool HasValidTargets => GetTargets().Any();

	public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
	{
		IEnumerable<TacticalAbilityTarget> targets = base.GetTargets(targetData, sourceActor, sourcePosition);
		TacActorSimpleAbilityAnimActionDef animAction = base.TacticalActor.ActorAnimActions.GetAnimAction<TacActorSimpleAbilityAnimActionDef>(this);
		Transform gunPointTransform = GetGunpointTransform(base.TacticalActor.TargetDummy.AddonsManager);
		// One cast object serves all targets; SetLine re-aims it for each segment.
		PhysicsCast physicsCast = new PhysicsCast
		{
			LayerMask = UnityLayers.BlockingAll,
			SingleResult = true,
			FilterPredicate = BaseMap.IgnoreActors(base.TacticalActor)
		};
		foreach (TacticalAbilityTarget target in targets)
		{
			// The dummy is reposed for each target because the launch point depends on the facing
			// direction.
			base.TacticalActor.TargetDummy.PlaceForClip(animAction.Clip, ThrowActorAbilityDef.ThrowEventName, false, base.TacticalActor.Pos, Quaternion.LookRotation(target.PositionToApply - base.TacticalActor.Pos));
			Vector3 position = gunPointTransform.position;
			Trajectory trajectory = CreateTrajectory(position, target.PositionToApply);
			bool obstructed = false;
			// Traces in steps of 1; the callback returns false at the first hit to stop tracing,
			// and that marks the target obstructed.
			TrajectoryUtil.Trace(trajectory, 1f, delegate(TrajectoryPoint p1, TrajectoryPoint p2)
			{
				physicsCast.SetLine(p1.Position, p2.Position);
				if (physicsCast.Cast())
				{
					obstructed = true;
					return false;
				}
				return true;
			});
			if (!obstructed)
			{
				yield return target;
			}
		}
	}

	protected override IEnumerator<NextUpdate> OnActionDo(TacticalAbilityTarget target)
	{
		// Uses the real actor's addons rather than the dummy, so the launch point follows the
		// actor's actual pose.
		Transform gunPointTransform = GetGunpointTransform(base.TacticalActor.AddonsManager);
		Trajectory trajectory = CreateTrajectory(gunPointTransform.position, target.PositionToApply);
		GameObject actorInAir = Object.Instantiate(ThrowActorAbilityDef.ActorInAirVisuals);
		float dist = 0f;
		trajectory.Sample(dist, out var pos, out var dir);
		UpdateTransform(actorInAir.transform, pos, dir);
		while (dist < trajectory.Length)
		{
			yield return NextUpdate.NextFixed;
			// Advances by Speed times the fixed delta each fixed step. For example, a speed of 7
			// and a delta of 0.02 moves 0.14 per step.
			dist = (float)((TimeUnit)dist + (TimeUnit)ThrowActorAbilityDef.Speed * (float)Timing.FixedDelta);
			// The clamp makes the last sample land exactly at the arc's end, which also ends the
			// loop.
			dist = Mathf.Min(dist, trajectory.Length);
			trajectory.Sample(dist, out pos, out dir);
			UpdateTransform(actorInAir.transform, pos, dir);
		}
		Object.Destroy(actorInAir);
	}

	private Transform GetGunpointTransform(AddonsManager addonsManager)
	{
		AddonSlot addonSlot = addonsManager.RootAddon.FindAddonSlot(ThrowActorAbilityDef.GunPointSlotDef);
		return addonsManager.FindTransform(addonSlot.AttachmentPointName);
	}

	private Trajectory CreateTrajectory(Vector3 src, Vector3 dst)
	{
		return new ParabolicTrajectory(src, dst, ThrowActorAbilityDef.HeightToLengthRatio);
	}

	private void UpdateTransform(Transform actorTransform, Vector3 pos, Vector3 dir)
	{
		actorTransform.position = pos;
		// The object faces along the arc's tangent, with world up as the up vector.
		actorTransform.rotation = Quaternion.LookRotation(dir, Vector3.up);
	}
}
