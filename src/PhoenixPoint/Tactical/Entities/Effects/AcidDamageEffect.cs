/*
 * Turns an acid hit into one generated damage entry. A receiver with armor loses only armor, and a
 * receiver without armor loses only health. Both amounts are scaled by the accumulation's source
 * multiplier.
 */
using Base.Entities.Effects;
using Base.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects;

public class AcidDamageEffect : DamageEffect
{
	public AcidDamageEffectDef AcidDamageEffectDef => Base.Defs.DefineableExtensions.Def<AcidDamageEffectDef>(this);

	public override void AddTarget(EffectTarget target, DamageAccumulation accum, IDamageReceiver recv, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit)
	{
		// Armor counts only above a 1E-05 tolerance, so armor 0 takes the health branch. Example:
		// ArmourShred 10 with multiplier 1.5 gives 15 armor damage and 0 health damage.
		bool hasArmor = (float)recv.GetArmor().Value > 1E-05f;
		float armorDamage = (hasArmor ? (AcidDamageEffectDef.ArmourShred * accum.SourceMultiplier) : 0f);
		float healthDamage = (hasArmor ? 0f : (AcidDamageEffectDef.MaximumDamage * accum.SourceMultiplier));
		DamageResult damageResult = new DamageResult
		{
			Source = Source,
			ArmorDamage = armorDamage,
			HealthDamage = healthDamage,
			ImpactForce = impactForce,
			ImpactHit = impactHit,
			DamageOrigin = damageOrigin,
			DamageTypeDef = AcidDamageEffectDef.DamageTypeDef
		};
		DamageAccumulation.TargetData generatedTarget = new DamageAccumulation.TargetData
		{
			Target = recv,
			AmountApplied = healthDamage,
			DamageResult = damageResult
		};
		accum.AddGeneratedTarget(generatedTarget, DamageAccumulation.AdditionMode.AlwaysAdd);
	}
}
