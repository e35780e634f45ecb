/*
 * Computes melee bash damage from the attacker's endurance, its selected equipment's weight and
 * any tagged bonus-attack-damage modifications, then feeds the result into the base damage effect.
 * In a real application with visible equipment, a share of that damage is also queued against the
 * equipment itself. Added damage is applied at once when the param asks for it or when simulating.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Levels;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Equipments;
using System;
using System.Linq;

using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class MeleeBashDamageEffect : DamageEffect
	{
		public MeleeBashDamageEffectDef MeleeBashDamageEffectDef
		{
			get { return this.Def<MeleeBashDamageEffectDef>(); }
		}

		private TacticalActor TacticalActor
		{
			get { return Source.GetSourceTacticalActorBase() as TacticalActor; }
		}

		private Equipment Equipment
		{
			get { return TacticalActor.Equipments.SelectedEquipment; }
		}

		public static float GetDamageValue(TacticalActor actor, Equipment equipment, float enduranceToDamageCoef, GameTagDef meleeWeaponTagDef)
		{
			if (actor == null)
			{
				return 0f;
			}

			float weight = 0f;
			if (equipment != null)
			{
				weight = equipment.Weight;
			}

			// Weight is clamped to at least 1, so with no equipment the damage equals the
			// endurance. For example, weight 3 and endurance 10 give 30.
			float baseDamage = Mathf.Ceil(Mathf.Max(weight, 1) * actor.CharacterStats.Endurance);
			var modifications = actor.ItemTagModifications.Where(mod =>
					mod.ItemTag == meleeWeaponTagDef &&
					mod.EquipmentStatModification.TargetStat == StatModificationTarget.BonusAttackDamage)
					.ToList();

			if (modifications.Count <= 0)
			{
				return baseDamage;
			}

			var totalModValue = 0f;
			foreach (var tagStatMod in modifications)
			{
				var statModification = tagStatMod.EquipmentStatModification;

				switch (statModification.Modification)
				{
					case StatModificationType.Add:
					case StatModificationType.AddMax:
					case StatModificationType.AddMin:
					case StatModificationType.AddRestrictedToBounds:
						{
							totalModValue += statModification.Value;
							break;
						}
					case StatModificationType.Multiply:
					case StatModificationType.MultiplyMax:
					case StatModificationType.MultiplyMin:
					case StatModificationType.MultiplyRestrictedToBounds:
						{
							// Multipliers become an additive delta on the unmodified base, so they
							// do not compound. For example, base 30 with a ×1.5 and a +5 gives 30
							// + 15 + 5 = 50.
							totalModValue += statModification.Value * baseDamage - baseDamage;
							break;
						}
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			baseDamage = Mathf.Ceil(baseDamage + totalModValue);

			// The final value is rounded up and never negative.
			return Mathf.Max(0f, baseDamage);
		}

		protected override void OnApply(EffectTarget target)
		{
			var damageDealer = Source as IDamageDealer;
			var param = target.GetParam<DamageEffect.Params>();
			param.DamageAccum.InitialAmount = GetDamageValue(TacticalActor, Equipment, MeleeBashDamageEffectDef.EnduranceToDamageCoefficient, MeleeBashDamageEffectDef.MeleeWeaponTagDef);
			param.DamageAccum.Amount = param.DamageAccum.InitialAmount;

			base.OnApply(target);

			// Equipment damage is added only in a real application with visible selected
			// equipment. It is the floor of the initial amount times DamageAmountForTheEquipment,
			// so 30 × 0.5 gives 15.
			if (Equipment != null && Equipment.IsVisible && !IsSimulation(target))
			{
				var equipmentDamageAccumulation = new DamageAccumulation(damageDealer.GetDamagePayload(),
					Source,
					Mathf.Floor(param.DamageAccum.InitialAmount * MeleeBashDamageEffectDef.DamageAmountForTheEquipment),
					true);
				equipmentDamageAccumulation.AddTarget(Equipment, Equipment.GetAimPoint().position, Vector3.zero, CastHit.Empty, DamageEffect.GetPredictor(target));
				param.DamageAccum.AddTargets(equipmentDamageAccumulation);
			}

			// Without ApplyImmediately or a simulation, the added damage is left in the
			// accumulation and not applied here.
			if (param.ApplyImmediately || IsSimulation(target))
			{
				param.DamageAccum.ApplyAddedDamage();
			}
		}
	}
}
