/*
 * Holds the serialized settings for one attack's damage: a single damage type or a list of damage
 * keywords, armour piercing and shred, multipliers, delivery shape, range and projectile counts.
 * ApplyDamagePayload starts with no accumulation and calls AccumulateDamage, which wraps the hit
 * in an EffectTarget carrying DamageEffect.Params. It then applies either DamageType alone or,
 * when keywords exist, a priority keyword followed by each solo effector, merging every result
 * into one DamageAccumulation. The Get and Generate methods derive range, radius, damage, shred
 * and piercing, preferring keyword values over the plain fields. GetPayloadAiDamageScore and
 * CalculateDamageResultForAiTarget estimate outcomes for the AI without applying anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	[Serializable]
	public class DamagePayload
	{
		[Header("Damage effects and value")]
		[Tooltip("The type of damage to be applied")]
		public DamageTypeBaseEffectDef DamageType;

		[Tooltip("CustomEffect is applied at the start of DamageType application!")]
		public EffectDef CustomEffect;

		public float DamageValue;

		/// <summary>
		/// Used only when no piercing keyword is present, because GetRawPiercingValue and
		/// GenerateArmourPiercingAmount prefer the keyword's value.
		/// </summary>
		public float ArmourPiercing;

		/// <summary>
		/// GenerateArmourShredAmount compares a roll from 0 to 99 against this value. At 0 shred
		/// never happens unless it is guaranteed, and at 100 it always happens.
		/// </summary>
		[Range(0f, 100f)]
		public int ArmourShredProbabilityPerc;

		/// <summary>
		/// Used only when no shredding keyword is present, because GetRawShredValue prefers the
		/// keyword's value.
		/// </summary>
		public float ArmourShred;

		[Header("Visuals")]
		public ProjectileDef ProjectileVisuals;

		public GameObject ObjectToSpawnOnExplosion;

		public GameObject CameraShake;

		public bool OverrideAimIKSettings;

		public bool DisableAimIKForMeleeRange;

		/// <summary>
		/// Static, so one switch covers every payload; when it is true, GetPayloadAiDamageScore
		/// logs its full breakdown for each target it scores.
		/// </summary>
		public static bool debugAiScore;

		/// <summary>
		/// Chooses the keyword path in AccumulateDamage, GetTopPriorityDamageType and
		/// GenerateDamageValue as soon as DamageKeywords holds at least one entry. It relies on
		/// DamageKeywords never being null.
		/// </summary>
		public bool KeywordFlow
		{
			get
			{
				return this.DamageKeywords.Count > 0;
			}
		}

		public void ApplyDamagePayload(CastHit hit, Vector3 dir, IDamageDealer damageDealer, DamagePredictor predictor = null, EffectTarget target = null)
		{
			// Starting from null lets AccumulateDamage adopt or create the accumulation, so this
			// method never needs to construct one itself.
			DamageAccumulation damageAccumulation = null;
			this.AccumulateDamage(ref damageAccumulation, hit, dir, damageDealer, predictor, target);
			// Runs only after every keyword pass has added its targets, so all of them are applied
			// together in a single call.
			damageAccumulation.ApplyAddedDamage();
		}

		/// <summary>
		/// The ref accumulation can be passed through several calls, gathering damage from many
		/// hits before one ApplyAddedDamage. A null value is replaced by the first accumulation
		/// this call produces.
		/// </summary>
		public void AccumulateDamage(ref DamageAccumulation accum, CastHit hit, Vector3 dir, IDamageDealer damageDealer, DamagePredictor predictor, EffectTarget target = null)
		{
			// The repository comes from the dealer's tactical actor, so damageDealer must resolve
			// to one.
			DefRepository defRepository = damageDealer.GetTacticalActor().Repo;
			// Rebuilds the target so its params carry the predictor and the current accumulation,
			// which may still be null here.
			target = this.GenerateEffectTarget(accum, hit, dir, predictor, target);
			if (!this.KeywordFlow)
			{
				Effect.Apply(defRepository, this.DamageType, target, damageDealer);
				if (accum == null)
				{
					// With no caller accumulation, this takes whatever accumulation the params
					// hold once the effect has run.
					accum = target.GetParam<DamageEffect.Params>().DamageAccum;
					return;
				}
				accum.AddTargets(target.GetParam<DamageEffect.Params>().DamageAccum);
				return;
			}
			else
			{
				// This keyword is applied first and is the one that owns the shared accumulation.
				DamageKeywordPair priorityKeyword = this.GetPriorityKeyword();
				if (accum == null)
				{
					// When no accumulation exists yet, the priority keyword creates it. It is also
					// stored in the params so the effect writes into it.
					accum = priorityKeyword.GenerateDamageAccumulation(this, damageDealer);
					target.GetParam<DamageEffect.Params>().DamageAccum = accum;
				}
				Effect.Apply(defRepository, priorityKeyword.DamageKeywordDef.DamageTypeDef, target, damageDealer);
				accum.AddTargets(target.GetParam<DamageEffect.Params>().DamageAccum);
				// Solo effectors run in ascending priority order. Each one gets its own
				// accumulation and a target built with the main target as its template, so all of
				// them reuse its object, position and rotation.
				using (IEnumerator<DamageKeywordPair> enumerator = this.GetPrioritizedEffectors().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DamageKeywordPair damageKeywordPair = enumerator.Current;
						// GetPriorityKeyword can fall back to a solo effector. This check stops
						// that keyword from being applied a second time.
						if (damageKeywordPair != priorityKeyword)
						{
							DamageAccumulation damageAccumulation = damageKeywordPair.GenerateDamageAccumulation(this, damageDealer);
							EffectTarget effectorTarget = this.GenerateEffectTarget(damageAccumulation, hit, dir, predictor, target);
							Effect.Apply(defRepository, damageKeywordPair.DamageKeywordDef.DamageTypeDef, effectorTarget, damageDealer);
							accum.AddTargets(effectorTarget.GetParam<DamageEffect.Params>().DamageAccum);
						}
					}
					return;
				}
			}
		}

		/// <summary>
		/// Only keywords flagged UseForAiVulnerabilityCheck are evaluated. Example: a value of 30
		/// with a receiver multiplier of 0.5 gives damage 15, and armour 10 with piercing 4 gives
		/// armour 6. Armour is not clamped here, so piercing above the armour value makes it
		/// negative.
		/// </summary>
		public void CalculateDamageResultForAiTarget(IDamageReceiver receiver, ref DamageResult damageResult)
		{
			foreach (DamageKeywordPair damageKeywordPair in from k in this.DamageKeywords
															where k.DamageKeywordDef.UseForAiVulnerabilityCheck
															select k)
			{
				float damage = damageKeywordPair.Value * receiver.GetDamageMultiplierFor(damageKeywordPair.DamageKeywordDef.DamageTypeDef, this);
				float armor = (float)receiver.GetArmor() - this.GenerateArmourPiercingAmount();
				damageKeywordPair.DamageKeywordDef.ApplyAiEvaluationEffect(damage, armor, ref damageResult);
			}
		}

		/// <summary>
		/// Reuses the template's params when they are DamageEffect.Params, otherwise it creates new
		/// ones. Impact hit, force and origin are filled only while they still hold default values,
		/// so values already set by the template win over this hit.
		/// </summary>
		private EffectTarget GenerateEffectTarget(DamageAccumulation accum, CastHit hit, Vector3 dir, DamagePredictor predictor, EffectTarget template)
		{
			DamageEffect.Params @params = ((((template != null) ? template.Param : null) is DamageEffect.Params) ? template.GetParam<DamageEffect.Params>() : new DamageEffect.Params());
			@params.Predictor = predictor;
			@params.DamageAccum = accum;
			if (Global.IsDefaultValue<CastHit>(@params.ImpactHit) && !Global.IsDefaultValue<CastHit>(hit))
			{
				@params.ImpactHit = hit;
			}
			if (Global.IsDefaultValue<Vector3>(@params.ImpactForce) && !Global.IsDefaultValue<Vector3>(dir) && this.ProjectileVisuals != null)
			{
				// Impact force is set only when projectile visuals exist, scaled by their
				// ImpactForce along the shot direction.
				@params.ImpactForce = dir * this.ProjectileVisuals.ImpactForce;
			}
			if (Global.IsDefaultValue<Vector3>(@params.DamageOrigin) && !Global.IsDefaultValue<Vector3>(hit.Point))
			{
				@params.DamageOrigin = hit.Point;
			}
			// Without a template, the position is the hit point pushed out along the surface
			// normal by ImpactNormalDisplacement, or by 0 when there are no projectile visuals.
			return new EffectTarget
			{
				GameObject = (template?.GameObject ?? hit.Collider?.gameObject),
				Position = ((template != null) ? template.Position : (hit.Point + hit.Normal * (this.ProjectileVisuals?.ImpactNormalDisplacement ?? 0f))),
				Rotation = ((template != null) ? template.Rotation : Quaternion.LookRotation(dir)),
				Param = @params
			};
		}

		/// <summary>
		/// Returns only SoloEffector keywords, lowest KeywordApplicationPriority first. The query
		/// is lazy, so it is re-evaluated each time it is enumerated.
		/// </summary>
		private IEnumerable<DamageKeywordPair> GetPrioritizedEffectors()
		{
			return from k in this.DamageKeywords
				where k.DamageKeywordDef.SoloEffector
				select k into k
				orderby k.DamageKeywordDef.KeywordApplicationPriority
				select k;
		}

		/// <summary>
		/// Scans keywords from the lowest priority value upward and returns the first one that
		/// applies standard damage and is not a solo effector. Failing that, it returns the
		/// lowest-priority keyword of all, or null for an empty list. Example: with Shred (priority
		/// 1, solo) and Damage (priority 5, standard), Damage is returned; with Shred alone, Shred
		/// is returned.
		/// </summary>
		private DamageKeywordPair GetPriorityKeyword()
		{
			DamageKeywordPair fallbackKeyword = null;
			IEnumerator<DamageKeywordPair> enumerator = (from k in this.DamageKeywords
														 orderby k.DamageKeywordDef.KeywordApplicationPriority
														 select k).GetEnumerator();
			while (enumerator.MoveNext())
			{
				DamageKeywordPair candidate = enumerator.Current;
				if (candidate.DamageKeywordDef.AppliesStandardDamage && !candidate.DamageKeywordDef.SoloEffector)
				{
					return candidate;
				}
				if (fallbackKeyword == null)
				{
					fallbackKeyword = candidate;
				}
			}
			return fallbackKeyword;
		}

		public DamageTypeBaseEffectDef GetTopPriorityDamageType()
		{
			if (!this.KeywordFlow)
			{
				return this.DamageType;
			}
			// Under KeywordFlow the list is non-empty, so GetPriorityKeyword cannot return null
			// here.
			DamageTypeBaseEffectDef damageTypeBaseEffectDef = this.GetPriorityKeyword().DamageKeywordDef.DamageTypeDef;
			if (!damageTypeBaseEffectDef)
			{
				// When the priority keyword has no damage type def, this falls back to the first
				// solo effector's def, which may itself be null.
				damageTypeBaseEffectDef = this.GetPrioritizedEffectors().FirstOrDefault<DamageKeywordPair>()?.DamageKeywordDef.DamageTypeDef;
			}
			return damageTypeBaseEffectDef;
		}

		/// <summary>
		/// In simulation the speed is raised to a floor that depends on trajectory length. With
		/// Speed 20, a trajectory of 2 gives 33.34 and one of 5 gives 66.67; with Speed 200 the
		/// result is 200 either way. Outside simulation Speed is returned unchanged.
		/// </summary>
		public float GetSpeed(bool isSimulation, float trajectoryLength)
		{
			float speed = 0f;
			if (isSimulation)
			{
				speed = ((trajectoryLength < 3f) ? Mathf.Max(33.34f, this.Speed) : Mathf.Max(66.67f, this.Speed));
			}
			else
			{
				speed = this.Speed;
			}
			return speed;
		}

		/// <summary>
		/// Gives the full value with no probability roll. GenerateArmourShredAmount adds the roll.
		/// </summary>
		public float GetRawShredValue()
		{
			DamageKeywordPair damageKeywordPair = this.DamageKeywords.FirstOrDefault((DamageKeywordPair k) => k.DamageKeywordDef is ShreddingDamageKeywordDataDef);
			if (damageKeywordPair != null)
			{
				return damageKeywordPair.Value;
			}
			return this.ArmourShred;
		}

		public float GetRawPiercingValue()
		{
			DamageKeywordPair damageKeywordPair = this.DamageKeywords.FirstOrDefault((DamageKeywordPair k) => k.DamageKeywordDef is PiercingDamageKeywordDataDef);
			if (damageKeywordPair != null)
			{
				return damageKeywordPair.Value;
			}
			return this.ArmourPiercing;
		}

		/// <summary>
		/// Melee and direct line return the caller's default, which is infinity unless one is
		/// given. Parabola returns a fixed 0.1, sphere returns AoeRadius and cone returns
		/// ConeRadius. Any other delivery type throws.
		/// </summary>
		public float GetAreaRadiusByDeliveryType(float defaultIncompatibleRadius = float.PositiveInfinity)
		{
			switch (this.DamageDeliveryType)
			{
			case DamageDeliveryType.Melee:
			case DamageDeliveryType.DirectLine:
				return defaultIncompatibleRadius;
			case DamageDeliveryType.Parabola:
				return 0.1f;
			case DamageDeliveryType.Sphere:
				return this.AoeRadius;
			case DamageDeliveryType.Cone:
				return this.ConeRadius;
			default:
				throw new NotImplementedException("DamageDeliveryType unsupported!");
			}
		}

		/// <summary>
		/// Application types not listed here keep the multiplier of 1.
		/// </summary>
		public float GetDamageMultiplier(DamageApplicationType applicationType)
		{
			float result = 1f;
			switch (applicationType)
			{
			case DamageApplicationType.Actor:
				result = this.ActorMultiplier;
				break;
			case DamageApplicationType.BodyPart:
				result = this.BodyPartMultiplier;
				break;
			case DamageApplicationType.Object:
				result = this.ObjectMultiplier;
				break;
			}
			return result;
		}

		/// <summary>
		/// Melee uses the caller's fallback, and a direct line extended to the map bounds is
		/// unlimited. Otherwise the result is Range plus whatever the bonus stat's
		/// CalcModValueBasedOn yields for Range.
		/// </summary>
		public float GetRangeByDeliveryType(float meleeRangeFallback, BaseStat rangeBonusStat = null)
		{
			if (this.DamageDeliveryType == DamageDeliveryType.Melee)
			{
				return meleeRangeFallback;
			}
			if (this.DamageDeliveryType == DamageDeliveryType.DirectLine && this.ExtendTrajectoryToMapBounds)
			{
				return float.PositiveInfinity;
			}
			return this.GenerateRangeValue(rangeBonusStat);
		}

		public float GetAbilityMaxRangeByDeliveryType(float rangeFallback, BaseStat rangeBonusStat = null)
		{
			// Sphere delivery uses AoeRadius as its maximum range. Otherwise rangeFallback also
			// serves as the melee fallback, and any result within 1e-5 of zero is replaced by
			// rangeFallback; a sphere with AoeRadius 0 therefore returns the fallback.
			float range = (this.DamageDeliveryType != DamageDeliveryType.Sphere) ? this.GetRangeByDeliveryType(rangeFallback, rangeBonusStat) : this.AoeRadius;
			range = ((!Utl.IsZero(range, 1E-05f)) ? range : rangeFallback);
			return range;
		}

		/// <summary>
		/// Parabola counts as single target even though GetAreaRadiusByDeliveryType gives it a 0.1
		/// radius; sphere and cone do not count.
		/// </summary>
		public bool IsSingleTarget()
		{
			return this.DamageDeliveryType == DamageDeliveryType.DirectLine || this.DamageDeliveryType == DamageDeliveryType.Melee || this.DamageDeliveryType == DamageDeliveryType.Parabola;
		}

		public bool DamageTypeHasShred()
		{
			return this.DamageKeywords.Any((DamageKeywordPair k) => k.DamageKeywordDef is ShreddingDamageKeywordDataDef) || (this.DamageType is StandardDamageTypeEffectDef && ((StandardDamageTypeEffectDef)this.DamageType).HasArmourShred);
		}

		public bool DamageTypeHasPierce()
		{
			// Unlike shred, piercing is also recognised on damage-over-time damage types.
			return this.DamageKeywords.Any((DamageKeywordPair k) => k.DamageKeywordDef is PiercingDamageKeywordDataDef) || (this.DamageType is StandardDamageTypeEffectDef && ((StandardDamageTypeEffectDef)this.DamageType).HasArmourPierce) || (this.DamageType is DamageOverTimeDamageTypeEffectDef && ((DamageOverTimeDamageTypeEffectDef)this.DamageType).HasArmourPierce);
		}

		/// <summary>
		/// The shred chance is ArmourShredProbabilityPerc out of 100. At 30, rolls of 0 to 29
		/// return the raw shred value and rolls of 30 to 99 return 0. Setting guaranteedShred skips
		/// the roll, but shred must still exist on the payload.
		/// </summary>
		public float GenerateArmourShredAmount(bool guaranteedShred = false)
		{
			if (!this.DamageTypeHasShred())
			{
				return 0f;
			}
			if (!guaranteedShred && UnityEngine.Random.Range(0, 100) >= this.ArmourShredProbabilityPerc)
			{
				return 0f;
			}
			return this.GetRawShredValue();
		}

		/// <summary>
		/// No randomness is involved, so this returns the same value as GetRawPiercingValue.
		/// </summary>
		public float GenerateArmourPiercingAmount()
		{
			DamageKeywordPair damageKeywordPair = this.DamageKeywords.FirstOrDefault((DamageKeywordPair k) => k.DamageKeywordDef is PiercingDamageKeywordDataDef);
			if (damageKeywordPair != null)
			{
				return damageKeywordPair.Value;
			}
			return this.ArmourPiercing;
		}

		/// <summary>
		/// Under KeywordFlow the priority keyword computes the damage itself, so DamageValue and
		/// the stat logic below are ignored.
		/// </summary>
		public float GenerateDamageValue(BaseStat damageBonusStat = null)
		{
			if (this.KeywordFlow)
			{
				return this.GetPriorityKeyword().GenerateDamageValue(damageBonusStat);
			}
			if (damageBonusStat != null)
			{
				return this.DamageValue + damageBonusStat.CalcModValueBasedOn(this.DamageValue);
			}
			return this.DamageValue;
		}

		/// <summary>
		/// The bonus is floored before it is added. Example: 3 projectiles with a modifier result
		/// of 1.5 give 3 + 1 = 4.
		/// </summary>
		public int GenerateProjectilesPerShot(BaseStat shotsBonusStat = null)
		{
			if (shotsBonusStat != null)
			{
				return this.ProjectilesPerShot + Mathf.FloorToInt(shotsBonusStat.CalcModValueBasedOn((float)this.ProjectilesPerShot));
			}
			return this.ProjectilesPerShot;
		}

		public float GenerateRangeValue(BaseStat rangeBonusStat = null)
		{
			if (rangeBonusStat != null)
			{
				return this.Range + rangeBonusStat.CalcModValueBasedOn(this.Range);
			}
			return this.Range;
		}

		/// <summary>
		/// Body-part health slots act as receivers for tactical actors, and a structural target is
		/// its own single receiver; any other target scores 0. Stats that stay at -1 mark them as
		/// unknown, which turns off the psychic, viral, sonic, mist and paralysing branches for
		/// non-actors.
		/// </summary>
		public float GetPayloadAiDamageScore(TacticalActorBase targetActorBase)
		{
			TacticalActor tacticalActor = targetActorBase as TacticalActor;
			List<IDamageReceiver> receivers;
			if (tacticalActor != null)
			{
				receivers = tacticalActor.BodyState.GetHealthSlots().OfType<IDamageReceiver>().ToList<IDamageReceiver>();
			}
			else
			{
				if (!(targetActorBase is StructuralTarget))
				{
					return 0f;
				}
				receivers = new List<IDamageReceiver>
				{
					(IDamageReceiver)targetActorBase
				};
			}
			// Every burst projectile counts as one shot. Example: 3 auto-fire shots with 2
			// projectiles each give 6.
			int shotCount = this.AutoFireShotCount * this.ProjectilesPerShot;
			float health = (float)targetActorBase.Health;
			float maxHealth = (float)targetActorBase.Health.Max;
			int willPoints = -1;
			int willpower = -1;
			int endurance = -1;
			int speed = -1;
			if (tacticalActor != null)
			{
				willPoints = tacticalActor.CharacterStats.WillPoints.IntValue;
				willpower = tacticalActor.CharacterStats.Willpower.IntValue;
				endurance = tacticalActor.CharacterStats.Endurance.IntValue;
				speed = tacticalActor.CharacterStats.Speed.IntValue;
			}
			// Order matters: piercing only affects keywords processed after it, and bleeding,
			// poison, viral and paralysing need hpDamage from earlier keywords.
			List<DamageKeywordPair> keywords = this.DamageKeywords;
			keywords = (from t in keywords
					 orderby t.DamageKeywordDef.KeywordApplicationPriority
					 select t).ToList<DamageKeywordPair>();
			bool isSphere = this.DamageDeliveryType == DamageDeliveryType.Sphere;
			int receiverCount = receivers.Count;
			// An actor with no health-slot receivers gets a flat score of 1.
			if (receiverCount == 0)
			{
				return 1f;
			}
			float piercing = 0f;
			float hpDamage = 0f;
			float wpDamage = 0f;
			float armorDamage = 0f;
			float burnDamage = 0f;
			int apDamage = 0;
			float hpHeal = 0f;
			float speedDamage = 0f;
			float hpDotDamage = 0f;
			float immediateDotDamage = 0f;
			float wpDotDamage = 0f;
			float wpHeal = 0f;
			bool willPanic = false;
			bool dazed = false;
			bool paralysed = false;
			int spawnedGoo = 0;
			int spawnedMist = 0;
			int paralysisStacks = 0;
			int poisonStacks = 0;
			int viralStacks = 0;
			int bleedStacks = 0;
			bool gooed = false;
			if (tacticalActor != null)
			{
				// Existing stacks are read from named statuses, and a missing status counts as 0.
				// Bleed uses its Value truncated to an int.
				paralysisStacks = (tacticalActor.Status.GetStatusByName("Paralysis") as DamageOverTimeStatus)?.IntValue ?? 0;
				poisonStacks = (tacticalActor.Status.GetStatusByName("Poison") as DamageOverTimeStatus)?.IntValue ?? 0;
				viralStacks = (tacticalActor.Status.GetStatusByName("Infected") as DamageOverTimeStatus)?.IntValue ?? 0;
				bleedStacks = (int)((tacticalActor.Status.GetStatusByName("Bleed") as BleedStatus)?.Value ?? 0f);
				int gooedValue;
				if (tacticalActor.Status.GetStatusByName("Gooed") == null)
				{
					gooedValue = 0;
				}
				else
				{
					gooedValue = 1;
				}
				gooed = (gooedValue != 0);
			}
			// A target already gooed has its speed set to 0, so goo earns no speed score against
			// it.
			if (gooed)
			{
				speed = 0;
			}
			SharedDamageKeywordsDataDef sharedDamageKeywords = targetActorBase.SharedData.SharedDamageKeywords;
			foreach (DamageKeywordPair damageKeywordPair in keywords)
			{
				// Keywords the target is immune to are skipped entirely.
				if (!targetActorBase.IsImmuneTo(damageKeywordPair.DamageKeywordDef.DamageTypeDef, null))
				{
					// Keywords are matched by reference against the target's shared keyword defs.
					// A keyword that matches none of them adds nothing.
					if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.DamageKeyword)
					{
						float damageSum = 0f;
						foreach (IDamageReceiver damageReceiver in receivers)
						{
							// This is the mean post-armour damage across receivers, multiplied by
							// the shot count. Example: value 30, armours 10 and 20 and piercing 5
							// give (25 + 15) / 2 = 20, times 6 shots = 120.
							damageSum += Mathf.Max(damageKeywordPair.Value - Mathf.Max((float)damageReceiver.GetArmor() - piercing, 0f), 0f);
						}
						hpDamage += damageSum / receiverCount * shotCount;
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.BlastKeyword)
					{
						// Blast scores only the best single receiver, multiplied by the shot
						// count.
						float maxDamage = 0f;
						foreach (IDamageReceiver damageReceiver in receivers)
						{
							if (maxDamage < Mathf.Max(damageKeywordPair.Value - Mathf.Max((float)damageReceiver.GetArmor() - piercing, 0f), 0f))
							{
								maxDamage = Mathf.Max(damageKeywordPair.Value - Mathf.Max((float)damageReceiver.GetArmor() - piercing, 0f), 0f);
							}
						}
						hpDamage += maxDamage * shotCount;
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.ShreddingKeyword)
					{
						float shredTotal = 0f;
						List<float> armorValues = new List<float>();
						float shredPerReceiver = 0f;
						foreach (IDamageReceiver damageReceiver in receivers)
						{
							armorValues.Add((float)damageReceiver.GetArmor());
						}
						// Armour is worn down across shots. Sphere shots shred every receiver in
						// full, while other shots divide each receiver's shred by the receiver
						// count. Example: value 5, armours 8 and 3, 2 shots: non-sphere gives 4
						// then 1.5, for 5.5; sphere gives 5 + 3 + 3 + 0 = 11.
						if (isSphere)
						{
							for (int shot = 0; shot < shotCount; shot++)
							{
								int armorIndex = 0;
								while (armorIndex < armorValues.Count)
								{
									shredTotal += Mathf.Min(damageKeywordPair.Value, armorValues[armorIndex]);
									armorValues[armorIndex] -= Mathf.Min(damageKeywordPair.Value, armorValues[armorIndex]);
									armorIndex++;
								}
							}
						}
						else
						{
							for (int shot = 0; shot < shotCount; shot++)
							{
								int armorIndex = 0;
								while (armorIndex < armorValues.Count)
								{
									shredPerReceiver = Mathf.Min(damageKeywordPair.Value, armorValues[armorIndex]) / receiverCount;
									armorValues[armorIndex] -= Mathf.Min(damageKeywordPair.Value, armorValues[armorIndex]);
									shredTotal += shredPerReceiver;
									armorIndex++;
								}
							}
						}
						armorDamage += shredTotal;
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.PiercingKeyword)
					{
						// Replaces any earlier piercing rather than adding to it, and only
						// keywords processed later use it.
						piercing = damageKeywordPair.Value;
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.SyphonKeyword)
					{
						float syphonSum = 0f;
						foreach (IDamageReceiver damageReceiver in receivers)
						{
							syphonSum += Mathf.Max(damageKeywordPair.Value - Mathf.Max((float)damageReceiver.GetArmor() - piercing, 0f), 0f);
						}
						hpDamage += syphonSum / receiverCount * shotCount;
						// Adds the whole running hpDamage to healing, including damage from
						// keywords processed earlier.
						hpHeal += hpDamage;
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.AcidKeyword)
					{
						// For a sphere, acid is counted once per receiver.
						if (isSphere)
						{
							hpDotDamage += damageKeywordPair.Value * shotCount * receiverCount;
						}
						else
						{
							hpDotDamage += damageKeywordPair.Value * shotCount;
						}
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.BleedingKeyword)
					{
						if (hpDamage > 0f)
						{
							// Bleeding counts only after direct damage. It adds three times value
							// × shots as damage over time and value × shots as immediate damage.
							hpDotDamage += damageKeywordPair.Value * shotCount * 3f;
							immediateDotDamage += damageKeywordPair.Value * shotCount;
						}
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.PoisonousKeyword)
					{
						if (hpDamage > 0f)
						{
							// Example: value 4, 1 shot and 2 poison stacks give (10 + 4 + 4) × 4 /
							// 20 = 3.6. The immediate damage is assigned rather than added, so it
							// replaces any bleeding amount set earlier.
							hpDotDamage += (10f + damageKeywordPair.Value * shotCount + 2f * poisonStacks) * damageKeywordPair.Value * shotCount / 20f;
							immediateDotDamage = damageKeywordPair.Value * shotCount;
						}
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.PsychicKeyword)
					{
						if (willPoints != -1)
						{
							// Will damage is capped at the current will points, and panic is set
							// when the total exceeds them.
							wpDamage += Mathf.Min(damageKeywordPair.Value * shotCount, (float)willPoints);
							if (willPoints < damageKeywordPair.Value * shotCount)
							{
								willPanic = true;
							}
						}
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.ViralKeyword)
					{
						if (willPoints != -1 && hpDamage > 0f)
						{
							// Example: value 2, 1 shot and 1 viral stack give (2 + 1 + 2) × 2 / 2
							// = 5.
							wpDotDamage += (damageKeywordPair.Value * shotCount + 1f + 2f * viralStacks) * damageKeywordPair.Value * shotCount / 2f;
							if (willPoints < damageKeywordPair.Value * shotCount)
							{
								willPanic = true;
							}
						}
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.SonicKeyword)
					{
						// Sonic dazes when willpower is at or below the keyword value. Shock
						// compares the value against current health instead.
						if (willpower != -1 && willpower <= damageKeywordPair.Value)
						{
							dazed = true;
						}
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.ShockKeyword)
					{
						if (health <= damageKeywordPair.Value)
						{
							dazed = true;
						}
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.ParalysingKeyword)
					{
						// Scored only while the target is not yet fully paralysed and direct
						// damage exists. Example: endurance 10, 2 stacks and value 5 × 1 shot: not
						// paralysed, since 7 < 10, and apDamage = (int)(0.7 × 4) − 2 / 10 × 4 = 2,
						// where the subtracted term uses integer division.
						if (paralysisStacks < endurance && hpDamage > 0f)
						{
							paralysed = paralysisStacks + damageKeywordPair.Value * shotCount >= endurance;
							apDamage = (int)((paralysisStacks + damageKeywordPair.Value * shotCount) / endurance * 4f) - paralysisStacks / endurance * 4;
						}
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.BurningKeyword)
					{
						// Burning ignores piercing and shot count, and takes the best receiver's
						// damage after armour.
						float maxBurn = 0f;
						foreach (IDamageReceiver damageReceiver in receivers)
						{
							if (maxBurn < Mathf.Max(damageKeywordPair.Value - (float)damageReceiver.GetArmor(), 0f))
							{
								maxBurn = Mathf.Max(damageKeywordPair.Value - (float)damageReceiver.GetArmor(), 0f);
							}
						}
						burnDamage += maxBurn;
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.GooKeyword)
					{
						// The area is 1 for non-sphere delivery and πr² for a sphere, truncated to
						// an int before it is multiplied by shots. Example: radius 2 gives 12 per
						// shot.
						float gooArea = 1f;
						if (isSphere)
						{
							gooArea = this.AoeRadius * this.AoeRadius * Mathf.PI;
						}
						if (speed > 0)
						{
							speedDamage = (float)speed;
						}
						spawnedGoo += (int)gooArea * shotCount;
					}
					else if (damageKeywordPair.DamageKeywordDef == sharedDamageKeywords.MistKeyword)
					{
						float mistArea = 1f;
						if (isSphere)
						{
							mistArea = this.AoeRadius * this.AoeRadius * Mathf.PI;
						}
						if (willPoints != -1)
						{
							// Mist adds a fixed 2 will-point damage over time per keyword,
							// whatever the shot count.
							wpDotDamage += 2f;
							if (willPoints < 2f)
							{
								willPanic = true;
							}
						}
						spawnedMist += (int)mistArea * shotCount;
					}
				}
			}
			// A full paralysis counts as maxHealth, and each AP lost counts as a quarter of it.
			// Panic adds half of maxHealth and a daze adds a quarter. The speed term is zero when
			// speed is 0 or below.
			float totalScore = hpDamage + wpDamage * 20f + burnDamage * 3f + armorDamage * 2f + (paralysed ? maxHealth : (apDamage * maxHealth / 4f)) + hpHeal * 0.3f + wpHeal + hpDotDamage * 0.5f + wpDotDamage * 10f + (willPanic ? (maxHealth / 2f) : 0f) + (dazed ? (maxHealth / 4f) : 0f) + spawnedMist * 2f + spawnedGoo * 2f + ((speed <= 0) ? 0f : Mathf.Min((float)speed, speedDamage)) * 10f;
			// Current health is reduced by direct, immediate, burn and existing poison and bleed
			// damage to decide whether the target dies.
			bool willKill = health - hpDamage - immediateDotDamage - burnDamage - poisonStacks - bleedStacks <= 0f;
			if (DamagePayload.debugAiScore)
			{
				Debug.Log(targetActorBase.DisplayName + "\nTotal Score: " + totalScore + "\nPiercing: " + piercing + "\nHPDamage: " + hpDamage + "\nburnDamage: " + burnDamage + "\nWPDamage: " + wpDamage + "\nArmorDamage: " + armorDamage + "\nAPDamage: " + apDamage + "\nSpeedDamage: " + speedDamage + "\nHPHeal: " + hpHeal + "\nWPHeal: " + wpHeal + "\nHPDotDamage: " + hpDotDamage + "\nWPDotDamage: " + wpDotDamage + "\nwillPanic: " + willPanic.ToString() + "\ndazed: " + dazed.ToString() + "\nparalysed: " + paralysed.ToString() + "\nspawnedMist: " + spawnedMist.ToString() + "\nspawnedGoo: " + spawnedGoo.ToString() + "\nparalisisStacks: " + paralysisStacks.ToString() + "\npoisonStacks: " + poisonStacks.ToString() + "\nviralStacks: " + viralStacks.ToString());
			}
			// A predicted kill scores exactly maxHealth, even when totalScore would be higher.
			if (willKill)
			{
				return maxHealth;
			}
			return totalScore;
		}

		/// <summary>
		/// The priority keyword's formula effect is tried first. With no keywords, the null
		/// propagation falls through to DamageType's formula effect.
		/// </summary>
		public DamageEffectDef TryGetDamageEffectDef()
		{
			EffectDef effectDef = this.GetPriorityKeyword()?.DamageKeywordDef.DamageTypeDef.FormulaEffect;
			if (effectDef != null)
			{
				return DamagePayload.TryGetDamageEffectDef(effectDef);
			}
			return DamagePayload.TryGetDamageEffectDef(this.DamageType.FormulaEffect);
		}

		/// <summary>
		/// Returns the def itself when it is a T, otherwise the first direct child of a
		/// MultiEffectDef that is a T. Children are searched only one level deep, and the result is
		/// null when nothing matches.
		/// </summary>
		public static T TryGetEffectDefOfType<T>(EffectDef extractFromEffect) where T : EffectDef
		{
			T result;
			if ((result = (extractFromEffect as T)) == null)
			{
				MultiEffectDef multiEffectDef = extractFromEffect as MultiEffectDef;
				result = ((extractFromEffect is MultiEffectDef) ? (multiEffectDef.EffectDefs.FirstOrDefault((EffectDef effectDef) => effectDef as T != null) as T) : null);
			}
			return result;
		}

		/// <summary>
		/// For a MultiEffectDef this returns the first child that yields a damage effect, or null;
		/// nested multi-effects inside it are not unpacked.
		/// </summary>
		public static DamageEffectDef TryGetDamageEffectDef(EffectDef extractFromEffect)
		{
			MultiEffectDef multiEffectDef = extractFromEffect as MultiEffectDef;
			if (multiEffectDef != null)
			{
				using (IEnumerator<EffectDef> enumerator = multiEffectDef.EffectDefs.AsEnumerable().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						EffectDef effect = enumerator.Current;
						DamageEffectDef damageEffectDefByCasting = DamagePayload.GetDamageEffectDefByCasting(effect);
						if (damageEffectDefByCasting != null)
						{
							return damageEffectDefByCasting;
						}
					}
				}
				return null;
			}
			return DamagePayload.GetDamageEffectDefByCasting(extractFromEffect);
		}

		/// <summary>
		/// Tries the casts in a fixed order, and the first non-null result wins.
		/// </summary>
		private static DamageEffectDef GetDamageEffectDefByCasting(EffectDef effect)
		{
			DamageEffectDef result;
			if ((result = (effect as DamageEffectDef)) == null && (result = ((effect as ExplosionEffectDef)?.DamageEffect)) == null && (result = ((effect as TacStatusEffectDef)?.GetDamageEffectDef())) == null)
			{
				result = ((effect as FireExplosionEffectDef)?.DamageEffectDef);
			}
			return result;
		}

		/// <summary>
		/// Starts empty, which keeps the single DamageType path until keywords are added.
		/// </summary>
		[Header("Damage Keywords Override")]
		public List<DamageKeywordPair> DamageKeywords = new List<DamageKeywordPair>();

		/// <summary>
		/// These values are returned by GetDamageMultiplier for actors, body parts and objects.
		/// </summary>
		[Header("Multipliers")]
		public float ActorMultiplier = 1f;

		public float BodyPartMultiplier = 1f;

		public float ObjectMultiplier = 1f;

		[Header("Delivery Type")]
		[Tooltip("How the attack damage travels to its target.")]
		public DamageDeliveryType DamageDeliveryType = DamageDeliveryType.DirectLine;

		/// <summary>
		/// In simulation GetSpeed may raise this speed to a minimum.
		/// </summary>
		public float Speed = 200f;

		[Tooltip("Stop when hitting first target or continue through it (ex. goo hits actor vs explosion affecting area)")]
		public bool StopOnFirstHit = true;

		[Tooltip("This is disabled if StopOnFirstHit is active.\nIf enabled there will be damage falloff depending on targets hit.\nIf disabled full damage amount will be applied in the area/trajectory/point irregardless of passing collisions.")]
		public bool StopWhenNoRemainingDamage = true;

		[Tooltip("Enabled - Clamp on the map bounds. In line mode it sets the range to max.\nDisabled - trajectory will be [Range] units in length.")]
		public bool ExtendTrajectoryToMapBounds = true;

		public float ParabolaHeightToLengthRatio = 0.1f;

		/// <summary>
		/// An infinite default means unlimited range for non-melee delivery unless it is
		/// configured.
		/// </summary>
		public float Range = float.PositiveInfinity;

		/// <summary>
		/// Also used as the maximum range for sphere delivery and in the AI score's goo and mist
		/// areas.
		/// </summary>
		public float AoeRadius = float.PositiveInfinity;

		public float ConeRadius = 1f;

		public string ProjectileOrigin = "EXT_ShootPoint";

		/// <summary>
		/// Multiplied by ProjectilesPerShot to give the AI score's shot count.
		/// </summary>
		public int AutoFireShotCount = 1;

		public int ProjectilesPerShot = 1;

		[Tooltip("Infinite charges weapons fire (RageBurstsWhenInfiniteCharges * AutoFireShotCount) shots when using the rage burst ability")]
		public int RageBurstsWhenInfiniteCharges = 10;

		public float ExplosionImpactForce = 4000f;
	}
}
