/*
 * Has the owning actor damage itself when activated. The amount comes from the def, and no damage
 * is applied if the actor is no longer active.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class SelfDamageAbility : TacticalAbility
	{
		public SelfDamageAbilityDef SelfDamageAbilityDef => this.Def<SelfDamageAbilityDef>();

		public override bool HasValidTargets => true;

		public override void Activate(object parameter)
		{
			base.Activate(parameter);
			// Base activation still runs when the actor is inactive, so costs may apply even
			// though no damage is dealt.
			if (TacticalActor.IsActive)
			{
				PlayAction(SelfDamageCrt, parameter);
			}
		}

		private IEnumerator<NextUpdate> SelfDamageCrt(PlayingAction action)
		{
			// Only health is damaged, with a fixed upward impact force of 200 originating at the
			// actor's own position.
			TacticalActor.ApplyDamage(new DamageResult
			{
				ArmorDamage = 0.0f,
				HealthDamage = SelfDamageAbilityDef.DamageAmount,
				ImpactForce = Vector3.up * 200f,
				DamageOrigin = TacticalActor.Pos
			});
			yield break;
		}
	}
}
