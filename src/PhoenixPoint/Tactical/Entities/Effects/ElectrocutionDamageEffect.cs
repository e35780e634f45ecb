/*
 * Spreads one damage hit over every health slot of a tactical actor instead of the single receiver
 * hit, using the predictor's receivers during simulation.
 */
using Base.Entities.Effects;
using Base.Defs;
using PhoenixPoint.Tactical.Entities.Equipments;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class ElectrocutionDamageEffect : DamageEffect
	{
		public ElectrocutionDamageEffectDef ElectrocutionDamageEffectDef => this.Def<ElectrocutionDamageEffectDef>();


		public override void AddTarget(EffectTarget target, DamageAccumulation accum, IDamageReceiver recv, Vector3 damageOrigin, Vector3 impactForce, Base.Levels.CastHit impactHit)
		{
			TacticalActor tacticalActor = recv.GetActor() as TacticalActor;
			// Receivers not owned by a TacticalActor add no target.
			if (tacticalActor == null)
				return;

			float damage = accum.Amount;
			IEnumerable<IDamageReceiver> healthSlots = this.GetActorHealthSlots(target, tacticalActor);

			// Amount is reset before each slot so every slot is added with the original value;
			// with 20 damage and 3 health slots, each slot gets 20.
			foreach (IDamageReceiver slot in healthSlots)
			{
				accum.Amount = damage;
				base.AddTarget(target, accum, slot, damageOrigin, impactForce, impactHit);
			}
		}

		private IEnumerable<IDamageReceiver> GetActorHealthSlots(EffectTarget target, TacticalActor actor)
		{
			if (DamageEffect.GetPredictor(target) != null)
			{
				foreach (ItemSlot healthSlot in actor.BodyState.GetHealthSlots())
				{
					yield return DamageEffect.GetPredictor(target).GetPredictingReceiver(healthSlot);
				}
				yield break;
			}
			foreach (ItemSlot healthSlot in actor.BodyState.GetHealthSlots())
			{
				yield return healthSlot;
			}
		}
	}
}
