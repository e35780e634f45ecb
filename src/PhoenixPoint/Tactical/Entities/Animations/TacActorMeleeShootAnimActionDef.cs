/*
 * Narrows a shoot clip set to melee attacks whose target lies within a vertical band relative to
 * the attacker.
 */
using System;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	/// <summary>
	/// Holds animation clips to play when actor is shooting with melee weapon.
	/// </summary>
	[CreateAssetMenu(fileName = "MeleeShootAnimActionDef", menuName = "Defs/Animations/Melee Shoot Anim Action")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class TacActorMeleeShootAnimActionDef : TacActorShootAnimActionDef
	{
		public override bool Match(object context)
		{
			// The base check can accept a default context, which the type check below then
			// rejects, so a melee set never serves as the default.
			if (!base.Match(context))
			{
				return false;
			}
			if (!(context is TacActorShootAnimActionDef.ShootContext))
			{
				return false;
			}
			TacActorShootAnimActionDef.ShootContext shootContext = (TacActorShootAnimActionDef.ShootContext)context;
			if (shootContext.Target == null)
			{
				return false;
			}
			// Example: a target 2 units above the shooting position gives y = 2, which is tested
			// against VerticalRange. Without a target the set never matches.
			Vector3 toTarget = shootContext.Target.GetWorkingPosition() - shootContext.ShootFromPos;
			return this.VerticalRange.IsInRange(toTarget.y);
		}

		/// <summary>
		/// Infinite bounds by default, so only the weapon and body part filters count until they
		/// are narrowed.
		/// </summary>
		public RangeData VerticalRange = new RangeData
		{
			Min = float.NegativeInfinity,
			Max = float.PositiveInfinity
		};
	}
}
