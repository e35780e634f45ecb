using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View.ViewModules;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	/// <summary>
	/// Damage accumulator class that is generated for all damage that is going to be applied upon impact
	/// Contains all information about the target, their respective HealthDamage and ArmorDamage results as well as all Statuses and StatModifications that will
	/// go into the target.
	/// </summary>
	[SerializeType]
	public class DamageAccumulation
	{
		/// <summary>
		/// Parameterless constructor for deserialization
		/// </summary>
		private DamageAccumulation()
		{
		}

		/// <summary>
		/// Default constructor without a damageTypeDef.
		/// Will generate values from the provided dmgDef and leave the DamageTypeDef as null
		/// </summary>
		/// <param name="dmgDef">Base values upon which the accumulator is generated</param>
		public DamageAccumulation(DamageEffectDef dmgDef, object source)
        {
			DamageEffectDef = dmgDef;

			InitialAmount = Amount = dmgDef.GenerateDamageAmount();
			ActorMultiplier = dmgDef.ActorMultiplier;
			BodyPartMultiplier = dmgDef.BodyPartMultiplier;
			ObjectMultiplier = dmgDef.ObjectMultiplier;
			ArmorShred = dmgDef.GenerateArmorShredAmount();
			ArmorPiercing = dmgDef.ArmourPiercing;
			DamageTypeDef = dmgDef.DamageTypeDef;
			SetSource(source);
		}

		/// <summary>
		/// Extended constructor that will use the DamageTypeDef param's values for the damageAccumulator
		/// while using the dmgDef's values for everything else
		/// </summary>
		/// <param name="dmgDef">Base values</param>
		/// <param name="damageTypeDef">The damagetype whose values will be used</param>
		public DamageAccumulation(DamageEffectDef dmgDef, object source, DamageTypeBaseEffectDef damageTypeDef) : this(dmgDef, source)
        {
			// SetSource already ran in the chained constructor with dmgDef's damage type.
			// SourceMultiplier is therefore still based on that type, not on damageTypeDef.
			DamageTypeDef = damageTypeDef;
        }

		/// <summary>
		/// Extended constructor that will use the provided float param "damageValue" as accumulation Amount instead of generating it from the dmgDef
		/// </summary>
		public DamageAccumulation(DamageEffectDef dmgDef, object source, float damageValue) : this(dmgDef, source)
        {
			// Replaces the rolled amount, but any roll done inside GenerateDamageAmount has
			// already taken place.
			InitialAmount = Amount = damageValue;
		}

		/// <summary>
		/// Extended constructor that will use the provided float param "damageValue" as base accumulation Amount.
		/// Will generate DamageKeywords from the provided payload param after generating all other values from it.
		/// </summary>
		public DamageAccumulation(DamagePayload payload, object source, float damageValue, bool useKeywords = true)
        {
			DamageEffectDef = payload.TryGetDamageEffectDef();
			InitialAmount = Amount = damageValue;
			ActorMultiplier = payload.GetDamageMultiplier(DamageApplicationType.Actor);
			BodyPartMultiplier = payload.GetDamageMultiplier(DamageApplicationType.BodyPart);
			ObjectMultiplier = payload.GetDamageMultiplier(DamageApplicationType.Object);
			ArmorShred = payload.GenerateArmourShredAmount(false);
			ArmorPiercing = payload.GenerateArmourPiercingAmount();
			DamageTypeDef = payload.GetTopPriorityDamageType();
			SetSource(source);

			//pre-process any keywords that don't need a target to process
			//store all DamageKeywords that require target data for processing
			//These are processed later when calling AddTarget with the right target data as param that applies the keyword effects as well
			if (useKeywords && payload.KeywordFlow)
            {
				// SoloEffector keywords are left out here. The rest run in ascending
				// KeywordApplicationPriority, so lower values act on this accumulation first.
				var processableKeywords = payload.DamageKeywords.Where(s => !s.DamageKeywordDef.SoloEffector).OrderBy(s => s.DamageKeywordDef.KeywordApplicationPriority);
				DamageKeywords = new List<DamageKeywordPair>();
				foreach (DamageKeywordPair kwPair in processableKeywords)
				{
					// AppliedOnInit keywords run now with no target and a dummy TargetData. Their
					// output is thrown away, so they only change this accumulation.
					if (kwPair.DamageKeywordDef.AppliedOnInit)
					{
						TargetData data = new TargetData();
						// ProcessDamageKeyword reads SourceActor.Status and SourceActor.Repo, so
						// this path needs a non-null SourceActor.
						ProcessDamageKeyword(kwPair, null, Vector3.zero, Vector3.zero, default, null, ref data);
					}
					else
					{
						DamageKeywords.Add(kwPair);
					}
				}

				//Modifying sourceActor damage keywords if existing
				if (SourceActor != null && SourceActor is TacticalActor)
				{
					// Bonus keywords from the attacking actor go after the sorted ones, whatever
					// their priority.
					DamageKeywords.AddRange((SourceActor as TacticalActor).GenerateBonusDamageKeywordsList());
				}
			}
		}
		#region Properties
		/// <summary>
		/// Reference to the damage effectdef. No adjustments will/should ever be made to the damage base amounts from within this class
		/// only to the result outside.
		/// </summary>
		[SerializeMember]
		public DamageEffectDef DamageEffectDef;

		/// <summary>
		/// Remaining amount of damage after targets have been added
		/// </summary>
		[SerializeMember]
		public float Amount;

		/// <summary>
		/// Multiplier for the damage against Actors
		/// </summary>
		[SerializeMember]
		public float ActorMultiplier;

		/// <summary>
		/// Multiplier for the damage against Actor bodyparts
		/// </summary>
		[SerializeMember]
		public float BodyPartMultiplier;

		/// <summary>
		/// Multiplier for the damage against level Objects
		/// </summary>
		[SerializeMember]
		public float ObjectMultiplier;

		/// <summary>
		/// Damage penetration shred amount
		/// </summary>
		[SerializeMember]
		public float ArmorPiercing;

		/// <summary>
		/// Enemy armor reduction amount
		/// </summary>
		[SerializeMember]
		public float ArmorShred;

		/// <summary>
		/// Reference to the damagetypedef of the damage. Should be the same as dmgDef.DamageTypeDef unless set otherwise
		/// </summary>
		[SerializeMember]
		public DamageTypeBaseEffectDef DamageTypeDef;

		/// <summary>
		/// Primary entity that causes the damage. Typically a projectile, ability or ActorStatus
		/// Does not take any damage modifiers into account from the SourceActor
		/// </summary>
		[SerializeMember]
		public object Source;

		/// <summary>
		/// Actor referenced as the source of the damage. In cases where SourceActor could not be found, same as Source
		/// If the damage is from an ActorStatus then this is the status.Target
		/// Takes the attackers outgoing DamagMultipliers into account
		/// </summary>
		[SerializeMember]
		public TacticalActorBase SourceActor;

		/// <summary>
		/// Has any remaining damage after processing
		/// </summary>
		public bool HasRemainingDamage 
		{ 
			get 
			{ 
				// Anything at or below 1e-05 counts as used up, so rounding leftovers stop further
				// processing.
				return Amount > 1e-05f; 
			} 
		}
		public bool IsFireDamageType
        {
            get
            {
				// Looks up the current level each time it is read, so it only works while a
				// tactical level is loaded.
				return DamageTypeDef == GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().VoxelMatrix.VoxelMatrixData.FireDamageTypeDef;
            }
        }

		/// <summary>
		/// Initial Amount of damage before any targets have been added
		/// </summary>
		[SerializeMember]
		public float InitialAmount;

		/// <summary>
		/// Used to keep track of any Keyword effects that outlive the main damage application. I.e. Status keywords like poison, shields or stasis
		/// </summary>
		[SerializeMember]
		public List<DamageKeywordPair> DamageKeywords;

		/// <summary>
		/// Outgoing damage multiplier of sourceActor
		/// </summary>
		[SerializeMember]
		public float SourceMultiplier;

		/// <summary>
		/// Indicates whether the damage should be reduced based on distance from the source
		/// </summary>
		[SerializeMember]
		public bool Attenuating;
		#endregion

		#region privateMembers
		private List<TargetData> _targetsData = new List<TargetData>();
		#endregion

		#region Methods
		/// <summary>
		/// Sets a new source. Also sets the SourceActor and updates the SourceMultiplier.
		/// </summary>
		public void SetSource(object source)
        {
			Source = source;
			SourceActor = TacUtil.GetSourceTacticalActorBase(source);
			SourceMultiplier = GetSourceDamageMultiplier(DamageTypeDef);
		}

		/// <summary>
		/// Resets amount to the DamageAccumulated initial amount.
		/// </summary>
		public void ResetToInitalAmount()
		{
			Amount = InitialAmount;
		}

		/// <summary>
		///  Gets the DamageResult previously generated for the provided target
		/// </summary>
		/// <param name="target">Target whose DamageResult is requested</param>
		public DamageResult? GetDamageResultFor(IDamageReceiver target)
        {
			return GetTargetData(target)?.DamageResult;
        }

		/// <summary>
		/// Stops any further damage processing. 
		/// Doesn't destroy any already added targets
		/// </summary>
		public void AddBlocker()
        {
			Amount = 0;
        }

		/// <summary>
		/// Damage multiplier of this accumulation for the provided application type
		/// </summary>
		public float GetDamageMultiplier(DamageApplicationType applicationType)
        {
			float multiplier = 1;
			switch (applicationType)
            {
				case DamageApplicationType.Actor:
					multiplier = ActorMultiplier;
					break;

				case DamageApplicationType.BodyPart:
					multiplier = BodyPartMultiplier;
					break;

				case DamageApplicationType.Object:
					multiplier = ObjectMultiplier;
					break;
            }
			return multiplier;
        }

		/// <summary>
		/// Armor of the provided target after shred and piercing have been subtracted
		/// </summary>
		private float GetEffectiveArmor(IDamageReceiver target)
        {
			// Clamped at 0, so shred plus piercing greater than the armour never adds damage. For
			// example, armour 5, shred 2 and piercing 4 give 0.
			return Mathf.Max(0, (target.GetArmor()?.IntValue ?? 0) - ArmorShred - ArmorPiercing);
		}

		/// <summary>
		/// Lists the unmodified Armor value for the target when not accounting for the damageMultipliers from DamageAccumulation.
		/// This value is for display purposes only
		/// </summary>
		public float GetUnscaledArmor(IDamageReceiver target)
		{
			var appliedMultiplier = GetDamageMultiplier(target.GetApplicationType());
			// A zero multiplier divides by zero and gives an infinite or undefined value.
			return GetEffectiveArmor(target) / appliedMultiplier;
		}

		/// <summary>
		/// Adds a manually generated TargetData. How an existing TargetData for the same IDamageReceiver is handled depends on the mode.
		/// </summary>
		public bool AddGeneratedTarget(TargetData data, AdditionMode mode = AdditionMode.AlwaysAdd)
        {
			// The same instance is never added twice, whatever the mode.
			if(_targetsData.Contains(data)) 
			{ 
				return true; 
			}
			var existingTargetData = GetTargetData(data.Target);
			switch (mode)
			{
				case AdditionMode.ReplaceIfExist:
					if(existingTargetData != null)
						_targetsData.Remove(existingTargetData);
					// Only the first matching entry is removed. Any further duplicates added by
					// AlwaysAdd remain.
					goto case AdditionMode.AlwaysAdd;

				case AdditionMode.SkipIfExist:
					if(existingTargetData != null)
						return true;
					goto case AdditionMode.AlwaysAdd;

				case AdditionMode.AddValuesToExisting:
					if (existingTargetData == null) 
					{ 
						return false; 
					}
					existingTargetData.AddValues(data);
					return true;

				case AdditionMode.AddValuesToExistingElseNew:
					if (existingTargetData == null)
						goto case AdditionMode.AlwaysAdd;
					existingTargetData.AddValues(data);
					return true;

				default:
					Debug.LogError($"Unsupported TargetData AdditionMode! {mode}");
					return false;

				case AdditionMode.AlwaysAdd:
					_targetsData.Add(data);
					return true;
			}
		}

		/// <summary>
		/// Generates the target data for the provided target(with damage reduction from armor, overkill reduction and impact multipliers). Used by the Projectile damagePayload build process
		/// to finalize a target's damageResult.
		/// </summary>
		/// <param name="target">Target to be damaged</param>
		/// <param name="damageOrigin">Damage origin point. Used when constructing a DamageResult for the target</param>
		/// <param name="impactForce">Impact force for torso bodypart impacts</param>
		/// <param name="impactHit">Impact hit data</param>
		/// <param name="damageAmountLeft">The resulting amount of remaining damage from the total amount after being applied to the provided target.</param>
		public TargetData GenerateStandardDamageTargetData(IDamageReceiver target, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, out float damageAmountLeft)
        {
			float initialAmount = Amount;
			damageAmountLeft = Amount;

			//In case the source has modifiers that affect her damage types then we need to substract 1 from the sourceMultiplier
			float sourceBonusMultiplier = Amount * GetSourceDamageMultiplier(DamageTypeDef, target) - Amount;

			float targetDamageTypeMultiplier = target.GetDamageMultiplierFor(DamageTypeDef, Source);

			// Accessory body parts get a multiplier of 0, so the divisions below become infinite.
			// Effective armour and unscaled health then turn infinite, and no health damage is
			// applied to them.
			float appliedMultiplier = target.IsAccessoryBodyPart() ? 0 : GetDamageMultiplier(target.GetApplicationType());

			//Calculating armour post-penetration
			var armorEffective = GetEffectiveArmor(target) / appliedMultiplier;

			// Armour is subtracted before the source bonus is added, so the bonus is never reduced
			// by armour. For example, Amount 10, armour 4, multiplier 1 and source multiplier 1.5
			// give 6 + 5 = 11.
			var initialDamage = Mathf.Max(0, damageAmountLeft - armorEffective) + sourceBonusMultiplier;

			// Health is scaled down into accumulation units, so damage beyond what can kill the
			// target stays in damageAmountLeft for later targets.
			var unscaledHealth = (float)target.GetHealth() / appliedMultiplier;
			var damageAmountApplied = Mathf.Min(initialDamage, unscaledHealth);

			// Fire damage is not used up by targets. damageAmountLeft keeps the full Amount, so
			// every target in the area takes the same input.
			if(!IsFireDamageType)
            {
				//reassigning the Remaining amount of damage
				damageAmountLeft = initialDamage;
				// The leftover is initialDamage minus what this target used. For example, with
				// initialDamage 11 and unscaled health 7, 4 is left to pass on.
				damageAmountLeft -= damageAmountApplied;
			}

			//extra hit damage will be added after the damage keyword has been processed and potentially adjusted
			var preKeywordIndividualHitDamage = damageAmountApplied * appliedMultiplier * targetDamageTypeMultiplier;

			return new TargetData() { 
				Target = target, AmountApplied = initialDamage,
				DamageResult = new DamageResult()
				{
					Source = Source, ArmorDamage = ArmorShred,
					ArmorMitigatedDamage = Mathf.Min(initialAmount, armorEffective),
					HealthDamage = preKeywordIndividualHitDamage,
					ImpactForce = impactForce, ImpactHit = impactHit, DamageOrigin = damageOrigin,
					DamageTypeDef = DamageTypeDef
				}
			};
		}
		
		/// <summary>
		/// Processes the provided target through this damageAccum instance and adds the targetData to the internal itemList.
		/// </summary>
		/// <param name="target">Target to be damaged</param>
		/// <param name="damageOrigin">Damage origin point. Used when constructing a DamageResult for the target</param>
		/// <param name="impactForce">Impact force for torso bodypart impacts</param>
		/// <param name="impactHit">Impact hit data</param>
		public void AddTarget(IDamageReceiver target, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, DamagePredictor predictor = null)
		{
			TargetData trueTargetData = null;

			//If there are no more keywords them simply process as you normally would. Else process the remaining keywords instead
			if (DamageKeywords == null || !DamageKeywords.Any())
            {
				//function that damages the target and returns the damage that is going to be applied to the target and the damage after all multipliers
				trueTargetData = GenerateStandardDamageTargetData(target, damageOrigin, impactForce, impactHit, out Amount);
				_targetsData.Add(trueTargetData);
				return;
            }

			if(predictor == null)
            {
				ProjectileLogic proj = TacUtil.GetSourceOfType<ProjectileLogic>(Source);
				predictor = proj?.Predictor;
			}

			//Process the extra DamageKeywords
			foreach (DamageKeywordPair keywordPair in DamageKeywords)
			{
				ProcessDamageKeyword(keywordPair, target, damageOrigin, impactForce, impactHit, predictor, ref trueTargetData);
			}

			if (trueTargetData != null)
			{
				_targetsData.Add(trueTargetData);
			}
		}
		/// <summary>
		/// Processed a keywordPair on the provided target. If the trueTargetData is null then it will generate a new TargetData for the provided target.
		/// </summary>
		private void ProcessDamageKeyword(DamageKeywordPair keywordPair, IDamageReceiver target, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, DamagePredictor predictor, ref TargetData data)
		{
			// Only keywords that apply standard damage read the attacker's BonusAttackDamage stat.
			// This needs SourceActor to be set.
			var contextStat = keywordPair.DamageKeywordDef.AppliesStandardDamage ? SourceActor.Status.GetStat(StatModificationTarget.BonusAttackDamage.ToString()) : null;
			float keywordDamageValue = keywordPair.GenerateDamageValue(contextStat);

			if (Attenuating && keywordPair.DamageKeywordDef.AttenuatesWithDistance)
			{
				var damageSource = TacUtil.GetSourceOfType<IDamageDealer>(Source);
				if (damageSource != null)
				{
					// The distance runs from the damage origin to the hit point. It is scaled
					// against the dealer's max range, which gives the keyword damage multiplier.
					float impactDistance = (damageOrigin - impactHit.Point).magnitude;
					keywordDamageValue *= Base.Utils.Maths.Utl.AttenuationMultiplier(impactDistance, damageSource.GetMaxRange());
				}
			}

			var tempKw = SourceActor.Repo.Instantiate<DamageKeyword>(keywordPair.DamageKeywordDef);
			if (tempKw.ProcessKeywordData(this, target, damageOrigin, impactForce, impactHit, keywordDamageValue, ref data, predictor))
			{
				return;
			}

			//If not returned early from correct function then respond with debug logging and exit
			bool precaution = predictor != null;
			var errorMsg = $"{keywordPair.DamageKeywordDef.name} failed to apply to target {target}! " +
				$"Resolution: '{tempKw.Result.Message}', DamageAccumulation Source: {Source}";
			// An abort that gives a message is expected and is logged only when asked for. Any
			// other failure is reported as an error.
			if (!string.IsNullOrWhiteSpace(tempKw.Result.Message) && tempKw.Aborted)
			{
                if (!precaution && DamageLogging.LogKeywordProcessingFail)
                {
					Debug.Log(errorMsg);
				}
			}
			else
			{
				Debug.LogError(errorMsg);
			}
		}

		public bool AddTargetStatus(IDamageReceiver target, StatusDef statusDef, int tacStatusValue = 1, TargetData data = null, object customSource = null, object customStatusTarget = null)
        {
			var targetActor = target.GetActor();
			if (targetActor == null)
			{
				return false; //Can't effect actors not yet spawned to the battlefield
			}
			// A target that takes zero damage from this damage type also gets no statuses from it.
			if (Base.Utils.Maths.Utl.IsZero(targetActor.GetDamageMultiplierFor(DamageTypeDef, Source)))
			{
				return false;
			}

			TacticalActorBase statusSourceActor = customSource != null ? TacUtil.GetSourceTacticalActorBase(customSource) : SourceActor;
			if (data == null)
            {
				data = GetTargetData(target);
				if (data == null)
                {
					// A status-only entry has an AmountApplied of 0.
					// GetAllActorStatusAccumulations relies on this to find parentless targets
					// that carry only statuses.
					data = new TargetData(target, statusSourceActor ?? Source, null, new List<StatusApplication>());
					_targetsData.Add(data);
				}
			}
			data.DamageResult.AddStatusApplication(statusDef, tacStatusValue, statusSourceActor ?? Source, customStatusTarget ?? target);
			return true;
		}

		public bool AddTargetStatModification(IDamageReceiver target, StatModification statMod, TargetData data = null, object customSource = null)
        {
			TacticalActorBase statModSourceActor = customSource != null ? TacUtil.GetSourceTacticalActorBase(customSource) : SourceActor;
			if (data == null)
			{
				data = GetTargetData(target);
				if (data == null)
				{
					data = new TargetData(target, statModSourceActor ?? Source, new List<StatModification>(), null);
					_targetsData.Add(data);
				}
			}
			data.DamageResult.AddStatModification(statMod);
			return true;
		}

		/// <summary>
		/// Adds all target entries from the 'other' accumulation object into this accumulation object
		/// Only result from the higher resulting AmountApplied for each target will be stored
		/// </summary>
		public void AddTargets(DamageAccumulation other)
		{
			foreach (TargetData otherTargetData in other._targetsData)
			{
				var existingCopy = GetTargetData(otherTargetData.Target);
				if (existingCopy == null)
				{
					existingCopy = new TargetData();
					existingCopy.CopyValues(otherTargetData);
					_targetsData.Add(existingCopy);
				}
				else
                {
					// When both sides have the same target, the entry with the larger
					// AmountApplied wins whole. The other one's statuses are dropped, not merged.
					// CopyValues shares the DamageResult reference.
					if(existingCopy.AmountApplied < otherTargetData.AmountApplied)
                    {
						existingCopy.CopyValues(otherTargetData);
					}
				}
			}
		}

		/// <summary>
		/// Applies all added targets with their respective damage results. See TargetData.ApplyToTarget()
		/// </summary>
		public void ApplyAddedDamage()
		{
			using (new UnityProfilerScope("ApplyAddedDamage"))
			{
				if(IsFireDamageType)
                {
					ApplyAddedDamage_Fire();
                    return;
                }
				//else default
				ApplyAddedDamage_Default();
			}
		}
		private void ApplyAddedDamage_Default()
        {
			// Only the body part with the highest AmountApplied per parent becomes that parent's
			// damage. Other parts of the same parent are still applied to themselves in the second
			// loop, so each part takes its own hit but the actor's health is hit only once.
			foreach (TargetData trueData in _targetsData
				.Where(td => td.Target.GetParent() != null).GroupBy(td => td.Target.GetParent())
				.Select(actorParts => actorParts.OrderByDescending(part => part.AmountApplied).First()))
			{
				var targetParent = trueData.Target.GetParent();
				float targetDamageTypeMultiplier = targetParent.GetDamageMultiplierFor(DamageTypeDef, Source);
				float appliedMultiplier = GetDamageMultiplier(targetParent.GetApplicationType());

				var parentResult = new DamageResult()
				{
					Source = Source,
					ApplyStatuses = trueData.DamageResult.ApplyStatuses,
					StatModifications = trueData.DamageResult.StatModifications,
					HealthDamage = Mathf.Max(0f, trueData.AmountApplied * appliedMultiplier * targetDamageTypeMultiplier),
					StunValue = trueData.DamageResult.StunValue,
					DamageOrigin = trueData.DamageResult.DamageOrigin,
					ImpactForce = trueData.DamageResult.ImpactForce,
					ImpactHit = trueData.DamageResult.ImpactHit,
					DamageTypeDef = trueData.DamageResult.DamageTypeDef ?? DamageTypeDef
				};

				//Properly adding the statuses and stats from the bodypart to the ActorData
				var complementaryDataToBeRemoved = GetTargetData(targetParent);
				// Status and stat entries added straight to the parent, for instance through
				// AddTargetStatus, are merged into parentResult and then removed. Without the
				// removal the second loop would apply them to the parent a second time.
				if (complementaryDataToBeRemoved != null)
				{
					parentResult.StunValue += complementaryDataToBeRemoved.DamageResult.StunValue;
					if (complementaryDataToBeRemoved.DamageResult.ApplyStatuses != null)
					{
						foreach (var status in complementaryDataToBeRemoved.DamageResult.ApplyStatuses)
						{
							parentResult.AddStatusApplication(status.StatusDef, status.Value, status.StatusSource, status.StatusTarget);
						}
					}
					if (complementaryDataToBeRemoved.DamageResult.StatModifications != null)
					{
						foreach (var statMod in complementaryDataToBeRemoved.DamageResult.StatModifications)
						{
							parentResult.AddStatModification(statMod);
						}
					}
					_targetsData.Remove(complementaryDataToBeRemoved);
				}

				targetParent.ApplyDamage(parentResult);
			}

			foreach (var td in _targetsData)
			{
				td.ApplyToTarget();
			}
			_targetsData.Clear();
		}
		private void ApplyAddedDamage_Fire()
        {
			if(_targetsData.Count == 0)
            {
				return;
            }

			IDamageReceiver target = null;
			float accumHealthDamage = 0;

			foreach (TargetData data in _targetsData)
			{
				// Only the first parent found gets the shared hit. Every TargetData also applies
				// its own result first.
				if(target == null && data.Target.GetParent() != null)
                {
					target = data.Target.GetParent();
                }
				accumHealthDamage += data.DamageResult.HealthDamage;

				data.ApplyToTarget();
			}
			if(target != null)
            {
				// The parent takes the average of all part health damage, not the sum. Parentless
				// entries are counted in the average too.
				float averageHealthDamage = accumHealthDamage / _targetsData.Count;
				var trueResult = new DamageResult()
				{
					Source = Source,
					HealthDamage = averageHealthDamage,
					DamageTypeDef = DamageTypeDef
				};
				target.ApplyDamage(trueResult);
			}
			_targetsData.Clear();
		}

        /// <summary>
        /// Removes all added targets without applying any damage to them. Can be used for instance when using the same DamageAccumulation instance for the
        /// Area overview and the Line AOE.
        /// </summary>
        public void ClearTargets()
        {
            _targetsData.Clear();
        }

        /// <summary>
        /// Gets the damageResult of all targets applied via this DamageAccumulation
        /// </summary>
        public IEnumerable<DamageResult> GetAllTargetDamageResults()
		{
			foreach(var td in _targetsData)
            {
				yield return td.DamageResult;
            }
		}

		public IEnumerable<TargetData> GetAllActorStatusAccumulations()
        {
			foreach(var data in _targetsData)
            {
				// Keeps only parentless targets with no applied damage, which means entries that
				// hold only statuses or stat changes.
				if(data.Target.GetParent() == null && Utl.IsZero(data.AmountApplied, 1e-05f))
                {
					yield return data;
				}
            }
        }

		/// <summary>
		/// Gets a previously calculated targetdata for the target
		/// </summary>
		public TargetData GetTargetData(IDamageReceiver target)
		{
			// Returns the first match. With duplicates from AlwaysAdd, later entries are not seen.
			return _targetsData.FirstOrDefault((td) => td.Target == target);
		}

		public DamageResult? GetTargetDamageResult(IDamageReceiver recv)
        {
			return GetTargetData(recv)?.DamageResult;
        }
		#endregion

		#region INTERNAL
		/// <summary>
		/// Damage type specific multiplier from the source's actor's damage type multipliers
		/// </summary>
		private float GetSourceDamageMultiplier(DamageTypeBaseEffectDef damageType, IDamageReceiver target = null)
        {
			float multiplier = 1;
			if (SourceActor != null && damageType != null)
			{
				foreach (IDamageMultiplier damageMultiplier in SourceActor.GetDamageMultipliers(
					DamageMultiplierType.Outgoing,
					damageType
				))
				{
					// Each multiplier adds its own part above 1. For example, 1.2 and 1.3 give
					// 1.5, not 1.56.
					multiplier += damageMultiplier.GetMultiplier(SourceActor, target) - 1f;
				}
			}
			return multiplier;
		}
        #endregion

        #region subClasses
        /// <summary>
        /// Data class that stores the targets and their respective damage result
        /// </summary>
        public class TargetData
		{
			public TargetData() { }
			public TargetData(IDamageReceiver target, object source, List<StatModification> statMods = null, List<StatusApplication> statuses = null)
			{
				Target = target;
				DamageResult = new DamageResult() { Source = source, StatModifications = statMods, ApplyStatuses = statuses };
			}

			public IDamageReceiver Target;
			public float AmountApplied;
			public DamageResult DamageResult;

			/// <summary>
			/// This TargetData instance applies the damage to the target itself.
			/// </summary>
			public void ApplyToTarget()
			{
				Target.ApplyDamage(DamageResult);
			}

			/// <summary>
			/// Replaces all local values with the other targetData's values.
			/// </summary>
			public void CopyValues(TargetData other)
			{
				Target = other.Target;
				AmountApplied = other.AmountApplied;
				DamageResult = other.DamageResult;
			}

			/// <summary>
			/// Done to ignore previous damage application (very useful for deterministic damage results when using mid-projectile oob checks)
			/// Adds the values from the other TargetData instance to this one if the source TargetData.Target is the same as this.Target.
			/// If not then no values are added and this function returns false.
			/// </summary>
			public bool AddValues(TargetData other)
			{
				if (other.Target != Target)
				{
					return false;
				}
				// Status and stat lists are added to through DamageResult, so the other entry's
				// lists are not touched.
				AmountApplied += other.AmountApplied;
				DamageResult.HealthDamage += other.DamageResult.HealthDamage;
				DamageResult.ArmorDamage += other.DamageResult.ArmorDamage;
				DamageResult.ArmorMitigatedDamage += other.DamageResult.ArmorMitigatedDamage;
				DamageResult.StunValue += other.DamageResult.StunValue;

				if (other.DamageResult.ApplyStatuses != null)
				{
					foreach (var status in other.DamageResult.ApplyStatuses)
					{
						DamageResult.AddStatusApplication(status.StatusDef, status.Value, status.StatusSource, status.StatusTarget);
					}
				}
				if (other.DamageResult.StatModifications != null)
				{
					foreach (var statMod in other.DamageResult.StatModifications)
					{
						DamageResult.AddStatModification(statMod);
					}
				}
				return true;
			}
        }
        #endregion

        public enum AdditionMode
        {
			/// <summary>
			/// Nothing special. If the IDamageReceiver already exists in the damageAccumulation then there will be multiple entries for it.
			/// </summary>
			AlwaysAdd,

            /// <summary>
            /// If a TargetData already existed for the provided IDamageReceiver then it will be replaced.
            /// </summary>
            ReplaceIfExist,

            /// <summary>
            /// If a TargetData already existed for the provided IDamageReceiver then it won't be added
            /// </summary>
            SkipIfExist,

            /// <summary>
            /// Existing values are added onto. If the other targetData's IDamageReceiver doesnt exist in this instance then
            /// nothing is added.
            /// </summary>
            AddValuesToExisting,

            /// <summary>
            /// Same as AddValuesToExisting except that in the case the existing TargetData doesnt exist it's simply added to the damageAccumulation
            /// </summary>
            AddValuesToExistingElseNew
        }
    }
}
