/*
 * Tracks bleeding on a tactical actor as one damage accumulator whose InitialAmount is the summed
 * BleedValue of the items in every bleeding slot. The first application creates the accumulator
 * and the slot list. A later application on an actor that already has a BleedStatus unapplies
 * itself and folds its slot's bleed into the existing status. Each tick resets the accumulator and
 * hands it to the damage effect. Particle systems are attached at a socket on each visible body
 * part of a bleeding slot. Detaching a body part subtracts its slot's bleed, and the status
 * unapplies once no slot remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatus))]
	public class BleedStatus : TacEffectStatus
	{
		/// <summary>
		/// The status effect must be the tactical DamageEffect, or this cast throws.
		/// </summary>
		private PhoenixPoint.Tactical.Entities.Effects.DamageEffect DamageEffect
		{
			get
			{
				return (PhoenixPoint.Tactical.Entities.Effects.DamageEffect)base.Effect;
			}
		}

		/// <summary>
		/// Serialized together with _slotNames. Its InitialAmount is the bleed level, and it
		/// changes as slots are added or removed.
		/// </summary>
		[SerializeMember]
		private DamageAccumulation _damageAccum;

		[SerializeMember]
		private List<string> _slotNames;

		/// <summary>
		/// Not serialized. OnApply rebuilds it from _slotNames on an already applied status, and
		/// OnUnapply empties it.
		/// </summary>
		private Dictionary<BodyPartAspect, GameObject> _particleSystemByBleedSource = new Dictionary<BodyPartAspect, GameObject>();

		/// <summary>
		/// The bleed level truncated to an integer, for example an InitialAmount of 3.7 gives 3.
		/// </summary>
		public override float Value
		{
			get
			{
				return (float)this.GetBleedLevel();
			}
		}

		public override List<string> GetTargetSlotsNames()
		{
			// Returns a copy, so callers can't change the tracked slot list.
			return this._slotNames.ToList<string>();
		}

		public override Base.Entities.Effects.EffectTarget GetEffectTarget()
		{
			// The damage effect is given this status's shared accumulator, so the damage it deals
			// is the summed bleed of all tracked slots.
			Base.Entities.Effects.EffectTarget effectTarget = base.GetEffectTarget();
			effectTarget.Param = new PhoenixPoint.Tactical.Entities.Effects.DamageEffect.Params
			{
				DamageAccum = this._damageAccum,
				ApplyImmediately = true
			};
			return effectTarget;
		}

		/// <summary>
		/// Spawns the bleed particle effect at the socket named in the actor's addon manager def.
		/// Returns false when the part already has particles, or when the socket is missing, which
		/// also logs an error.
		/// </summary>
		private bool TryAddParticleSystem(BodyPartAspect bleedSource)
		{
			if (this._particleSystemByBleedSource.ContainsKey(bleedSource))
			{
				return false;
			}
			ParticleEffectDef bleedParticleEffectDef = bleedSource.OwnerItem.TacticalActor.BodyState.CharacterAddonsManagerDef.BleedParticleEffectDef;
			Transform bleedPoint = bleedSource.OwnerItem.FindTransform(bleedParticleEffectDef.AttachmentSocketName);
			if (bleedPoint == null)
			{
				Debug.LogError(string.Format("Could not find bleed point '{0}' for {1}.", bleedParticleEffectDef.AttachmentSocketName, bleedSource), bleedParticleEffectDef);
				return false;
			}
			Base.Entities.Effects.EffectTarget target = new Base.Entities.Effects.EffectTarget
			{
				GameObject = bleedPoint.gameObject
			};
			Base.Entities.Effects.ParticleEffect particleEffect = Repo.Instantiate<Base.Entities.Effects.ParticleEffect>(bleedParticleEffectDef, null, null, null, false);
			particleEffect.Source = this.Source;
			particleEffect.Apply(target);
			// Keyed by body part, so the ContainsKey check above keeps one particle object per
			// part.
			this._particleSystemByBleedSource[bleedSource] = particleEffect.ParticleSystem;
			return true;
		}

		/// <summary>
		/// Looks for visible body-part items directly in this actor's named slot, but stores their
		/// particles on bleedStatus. That is the existing status when a new bleed is merged into
		/// it.
		/// </summary>
		private bool TryAddParticleSystem(BleedStatus bleedStatus, string slotName)
		{
			IEnumerable<BodyPartAspect> bleedSources = from item in this.TacticalActor.BodyState.GetSlot(slotName).GetAllDirectItems(false)
				where item.IsBodyPart && item.IsVisible
				select item.BodyPartAspect;
			bool result = false;
			foreach (BodyPartAspect bleedSource in bleedSources)
			{
				result = (result || bleedStatus.TryAddParticleSystem(bleedSource));
			}
			return result;
		}

		public void AddBleedDamage(float amount)
		{
			// Needs _damageAccum to exist, which happens only after a first OnApply has created
			// it.
			this._damageAccum.InitialAmount += amount;
		}

		public int GetBleedLevel()
		{
			// The accumulator is null before the first application, so the level reads as zero.
			if (this._damageAccum == null)
			{
				return 0;
			}
			return (int)this._damageAccum.InitialAmount;
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			// Read before base.OnApply so a first application can be told apart from a repeated
			// one.
			bool applied = this.Applied;
			base.OnApply(statusComponent);
			this.TacticalActorBase.AddonsManager.AddonDetaching += this.OnBodyPartDetaching;
			if (base.ActorIsImmune(this.TacticalActorBase))
			{
				base.RequestUnapply(statusComponent);
				return;
			}
			if (!applied)
			{
				BleedStatus status = statusComponent.GetStatus<BleedStatus>();
				string targetSlotName = this.GetTargetSlotName(this.Target);
				ItemSlot slot = this.TacticalActor.BodyState.GetSlot(targetSlotName);
				// Sum of BleedValue over every item directly in the target slot, for example parts
				// worth 1.5 and 2 give 3.5.
				float slotBleedValue = this.GetSlotBleedValue(slot);
				// An actor keeps a single BleedStatus, so this new one is unapplied and its slot's
				// bleed and name go to the existing status.
				if (status != null)
				{
					base.RequestUnapply(statusComponent);
					float value = status.Value;
					status.AddBleedDamage(slotBleedValue);
					status._slotNames.Add(targetSlotName);
					// Shows only the gain in integer level. An existing 4.0 plus a slot worth 2.5
					// moves Value from 4 to 6, so 2 is shown.
					base.ShowStatusNotification(new float?(status.Value - value));
					this.TryAddParticleSystem(status, targetSlotName);
					return;
				}
				this._damageAccum = new DamageAccumulation(this.DamageEffect.DamageEffectDef, this)
				{
					InitialAmount = slotBleedValue
				};
				this._slotNames = new List<string>();
				this._slotNames.Add(targetSlotName);
				base.ShowStatusNotification(new float?(this.Value));
				this.TryAddParticleSystem(this, targetSlotName);
				return;
			}
			// Already applied: particles are re-created for each recorded slot, and the
			// ContainsKey guard skips parts that still have them.
			foreach (string slotName in this._slotNames)
			{
				this.TryAddParticleSystem(this, slotName);
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			this.TacticalActorBase.AddonsManager.AddonDetaching -= this.OnBodyPartDetaching;
			// Destroys every spawned particle object and clears the map, so a later OnApply can
			// spawn them again.
			using (Dictionary<BodyPartAspect, GameObject>.Enumerator enumerator = this._particleSystemByBleedSource.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<BodyPartAspect, GameObject> sourceParticles = enumerator.Current;
					UnityEngine.Object.Destroy(sourceParticles.Value);
				}
			}
			this._particleSystemByBleedSource.Clear();
		}

		public override void ApplyEffect()
		{
			// Restores the accumulator to its InitialAmount before the base applies the effect, so
			// each tick starts from the full bleed level.
			this._damageAccum.ResetToInitalAmount();
			base.ApplyEffect();
		}

		private string GetTargetSlotName(object target)
		{
			// Target is either an ItemSlot or a slot-name string. Any other non-null type makes
			// the string cast throw.
			return (target as ItemSlot)?.GetSlotName() ?? ((string)target);
		}

		public override void SetParticleSystemsVisibleState(bool visible)
		{
			// Toggles the bleed particles together with the base status's own particle systems.
			base.SetParticleSystemsVisibleState(visible);
			using (Dictionary<BodyPartAspect, GameObject>.Enumerator enumerator = this._particleSystemByBleedSource.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<BodyPartAspect, GameObject> sourceParticles = enumerator.Current;
					sourceParticles.Value.gameObject.SetActive(visible);
				}
			}
		}

		private void RemoveBleedFromSlot(ItemSlot slot)
		{
			string slotName = slot.GetSlotName();
			// Only a tracked slot lowers the level. Its bleed is recomputed from the items it
			// holds now, and that value is subtracted.
			if (this._slotNames.Contains(slotName))
			{
				float slotBleedValue = this.GetSlotBleedValue(slot);
				this._damageAccum.InitialAmount -= slotBleedValue;
				this._slotNames.Remove(slotName);
			}
			// Also runs for untracked slots, so a detach while the list is empty still requests
			// unapply.
			if (Base.Global.IsEmpty<string>(this._slotNames))
			{
				base.RequestUnapply(this.StatusComponent);
			}
		}

		private float GetSlotBleedValue(ItemSlot slot)
		{
			// Unlike the particle lookup, this sums over direct items without filtering for body
			// parts or visibility.
			return (from item in slot.GetAllDirectItems(true)
			select item.BodyPartAspect.BleedValue).Sum();
		}

		/// <summary>
		/// Reacts only to TacticalItem body parts, removing the bleed of the slot they hang from.
		/// </summary>
		private void OnBodyPartDetaching(Addon addon)
		{
			TacticalItem tacticalItem = addon as TacticalItem;
			if (tacticalItem == null)
			{
				return;
			}
			if (!tacticalItem.IsBodyPart)
			{
				return;
			}
			this.RemoveBleedFromSlot(tacticalItem.ParentItemSlot);
		}
	}
}
