/*
 * Reloads a weapon from ammo clips the acting actor carries, whether the weapon is the actor's own
 * or is held by another actor. GetTargets builds weapon-and-clip pairs, and
 * GetDisabledStateInternal reads the same pairs to say why reloading is unavailable. Activate runs
 * ReloadCrt, which resolves the target again, fills a missing weapon or clip through
 * ChooseEquipmentAndAmmo, plays an animation and calls Reload, once or repeatedly when the def
 * asks for a full reload.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class ReloadAbility : TacticalAbility
	{
		public ReloadAbilityDef ReloadAbilityDef
		{
			get
			{
				return (ReloadAbilityDef)this.BaseDef;
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return this.GetTargets().Any<TacticalAbilityTarget>();
			}
		}

		/// <summary>
		/// True when a compatible clip sits in the actor's equipment slots rather than the general
		/// inventory. It is false whenever the source is not a TacticalItem, and while true the
		/// action point cost below drops to zero.
		/// </summary>
		private bool HasAmmoAtTheReady
		{
			get
			{
				return this.TacticalActor.Equipments.Items.Any((PhoenixPoint.Common.Entities.Items.Item e) => this.Source is PhoenixPoint.Tactical.Entities.Equipments.TacticalItem && (this.Source as PhoenixPoint.Tactical.Entities.Equipments.TacticalItem).TacticalItemDef.CompatibleAmmunition.Contains(e.ItemDef));
			}
		}

		public override float FractActionPointCost
		{
			get
			{
				if (this.HasAmmoAtTheReady)
				{
					return 0f;
				}
				return base.FractActionPointCost;
			}
		}

		/// <summary>
		/// EquipmentIsDisabled is added to the ignored states, so a disabled weapon does not block
		/// reloading on its own. Only a base result of NoValidTarget is refined; every other base
		/// state is returned unchanged.
		/// </summary>
		protected override PhoenixPoint.Common.Entities.AbilityDisabledState GetDisabledStateInternal(PhoenixPoint.Common.Entities.IgnoredAbilityDisabledStatesFilter filter)
		{
			PhoenixPoint.Common.Entities.IgnoredAbilityDisabledStatesFilter reloadFilter = new PhoenixPoint.Common.Entities.IgnoredAbilityDisabledStatesFilter(filter, new PhoenixPoint.Common.Entities.AbilityDisabledState[]
			{
				PhoenixPoint.Common.Entities.AbilityDisabledState.EquipmentIsDisabled
			});
			PhoenixPoint.Common.Entities.AbilityDisabledState disabledStateInternal = base.GetDisabledStateInternal(reloadFilter);
			if (disabledStateInternal == PhoenixPoint.Common.Entities.AbilityDisabledState.NoValidTarget)
			{
				// For another actor's weapon, no targets at all stays NoValidTarget, targets whose
				// weapons are all full give EquipmentIsFullyLoaded, and anything else is reported
				// as missing ammo.
				if (base.OriginTargetData.TargetResult == PhoenixPoint.Common.Entities.TargetResult.Actor)
				{
					IEnumerable<TacticalAbilityTarget> targets = base.GetTargets();
					bool canTakeAmmo = false;
					bool hasTargets = false;
					foreach (TacticalAbilityTarget tacticalAbilityTarget in targets)
					{
						hasTargets = true;
						if (tacticalAbilityTarget.Equipment.CommonItemData.CurrentCharges < tacticalAbilityTarget.Equipment.ChargesMax)
						{
							canTakeAmmo = true;
							break;
						}
					}
					if (!hasTargets)
					{
						return PhoenixPoint.Common.Entities.AbilityDisabledState.NoValidTarget;
					}
					if (!canTakeAmmo)
					{
						return PhoenixPoint.Common.Entities.AbilityDisabledState.EquipmentIsFullyLoaded;
					}
				}
				else
				{
					// A full source weapon reads as fully loaded; any other case, including a
					// source that is not Equipment, falls through to NoAmmoInInventory.
					PhoenixPoint.Tactical.Entities.Equipments.Equipment equipment = this.Source as PhoenixPoint.Tactical.Entities.Equipments.Equipment;
					if (equipment != null && equipment.CommonItemData.CurrentCharges == equipment.ChargesMax)
					{
						return PhoenixPoint.Common.Entities.AbilityDisabledState.EquipmentIsFullyLoaded;
					}
				}
				return PhoenixPoint.Common.Entities.AbilityDisabledState.NoAmmoInInventory;
			}
			return disabledStateInternal;
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			base.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.ReloadCrt), parameter);
		}

		/// <summary>
		/// A weapon without a clip gets the first compatible clip from the equipment slots, then
		/// from the inventory. A clip without a weapon gets a weapon from FindEquipmentForAmmoClip.
		/// With neither, the selected weapon is used and a clip is searched for the same way.
		/// Either out value can stay null.
		/// </summary>
		private void ChooseEquipmentAndAmmo(TacticalAbilityTarget target, out PhoenixPoint.Tactical.Entities.Equipments.Equipment equipment, out PhoenixPoint.Tactical.Entities.Equipments.TacticalItem ammoClip)
		{
			equipment = target.Equipment;
			ammoClip = target.TacticalItem;
			if (equipment == null || ammoClip == null)
			{
				if (equipment != null && ammoClip == null)
				{
					ammoClip = this.FindAmmoClipForEquipment(equipment, this.TacticalActor.Equipments);
					if (ammoClip == null)
					{
						ammoClip = this.FindAmmoClipForEquipment(equipment, this.TacticalActor.Inventory);
						return;
					}
				}
				else if (equipment == null && ammoClip != null)
				{
					equipment = this.FindEquipmentForAmmoClip(ammoClip, this.TacticalActor.Equipments);
					return;
				}
				else
				{
					equipment = this.TacticalActor.Equipments.SelectedEquipment;
					ammoClip = this.FindAmmoClipForEquipment(equipment, this.TacticalActor.Equipments);
					if (ammoClip == null)
					{
						ammoClip = this.FindAmmoClipForEquipment(equipment, this.TacticalActor.Inventory);
					}
				}
			}
		}

		private IEnumerator<NextUpdate> ReloadCrt(PlayingAction action)
		{
			TacticalAbilityTarget abilityTarget = action.Param as TacticalAbilityTarget;
			// The passed target is swapped for the matching target from GetTargets, which carries
			// the weapon and clip that GetReloadOthersWeaponTargets filled in.
			if (this.ReloadAbilityDef.TargetingDataDef.Origin.TargetResult == PhoenixPoint.Common.Entities.TargetResult.Actor)
			{
				abilityTarget = this.GetTargets().FirstOrDefault((TacticalAbilityTarget x) => x.Actor == abilityTarget.Actor);
			}
			PhoenixPoint.Tactical.Entities.Equipments.Equipment equipment = null;
			PhoenixPoint.Tactical.Entities.Equipments.TacticalItem ammoClip = null;
			this.ChooseEquipmentAndAmmo(abilityTarget, out equipment, out ammoClip);
			// For a weapon equipped by the actor itself, that weapon's reload clip replaces the
			// default action clip. Any other weapon belongs to the target, so the actor first
			// turns toward it.
			if (this.TacticalActor.Equipments.Equipments.Contains(equipment))
			{
				AnimationClip reloadClip = this.TacticalActor.ActorAnimActions.GetAnimAction<TacActorShootAnimActionDef>(TacActorShootAnimActionDef.MakeContext(this.TacticalActor, equipment, null, default(Vector3), null)).Reload;
				AnimationClip defaultActionClip = this.TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip;
				this.TacticalActor.AnimatorOverrides[defaultActionClip] = reloadClip;
				this.TacticalActor.AnimatorOverrides.ApplyOverrides();
				yield return Timing.Call(this.DoActionAnimation(false), null);
			}
			else
			{
				yield return Timing.Call(this.TacticalActor.TacticalNav.Face((abilityTarget.Actor.Pos - this.TacticalActor.Pos).normalized, false), null);
				yield return Timing.Call(this.DoActionAnimation(true), null);
				yield return Timing.Call(this.WaitForActionAnimationEnd(), null);
			}
			if (this.ReloadAbilityDef.FullyReload)
			{
				// Keeps loading clips until the weapon is full or no compatible clip is left; Reload
				// destroys each clip, so the next one is looked up, only in the inventory.
				while (equipment.CommonItemData.CurrentCharges < equipment.ChargesMax && ammoClip != null)
				{
					this.Reload(equipment, ammoClip);
					ammoClip = this.FindAmmoClipForEquipment(equipment, this.TacticalActor.Inventory);
				}
				yield break;
			}
			this.Reload(equipment, ammoClip);
			yield break;
		}

		/// <summary>
		/// The new item is lowered by the charges the source clip has spent. For a clip with 30 max
		/// and 12 current, spentCharges is 18. The new item is loaded into the weapon, and the
		/// source clip is destroyed.
		/// </summary>
		private void Reload(Equipment equipment, TacticalItem ammoClip)
		{
			TacticalItem tacticalItem = new TacticalItem();
			tacticalItem.Init(ammoClip.ItemDef, null);
			int spentCharges = ammoClip.ChargesMax - ammoClip.CommonItemData.CurrentCharges;
			tacticalItem.CommonItemData.ModifyCharges(-spentCharges, false);
			equipment.CommonItemData.Ammo.LoadMagazine(tacticalItem);
			ammoClip.Destroy();
		}

		/// <summary>
		/// The first compatible TacticalItem in the source actor's inventory, and then in its
		/// equipment slots for a TacticalActor, becomes the target's clip. The weapon becomes its
		/// equipment. Targets without a weapon or a clip are dropped, and the base targets are
		/// changed in place.
		/// </summary>
		private IEnumerable<TacticalAbilityTarget> GetReloadOthersWeaponTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			foreach (TacticalAbilityTarget target in base.GetTargets(targetData, sourceActor, sourcePosition))
			{
				Weapon weapon;
				if ((weapon = target.Actor.AddonsManager.RootAddon.OfType<Weapon>().FirstOrDefault<Weapon>()) != null)
				{
					IEnumerable<PhoenixPoint.Common.Entities.Items.Item> sourceItems = sourceActor.Inventory.Items;
					TacticalActor tacticalActor = sourceActor as TacticalActor;
					if (tacticalActor != null)
					{
						sourceItems = sourceItems.Concat(tacticalActor.Equipments.Items);
					}
					TacticalItem tacticalItem;
					if ((tacticalItem = sourceItems.OfType<TacticalItem>().FirstOrDefault((TacticalItem x) => weapon.WeaponDef.CompatibleAmmunition.Contains(x.ItemDef))) != null)
					{
						target.TacticalItem = tacticalItem;
						target.Equipment = weapon;
						yield return target;
					}
				}
			}
		}

		/// <summary>
		/// Empty clips and full weapons are removed. An Equipment source keeps only its own pairs
		/// with compatible ammo. Any other Item source keeps only the pairs that use it as the
		/// clip.
		/// </summary>
		public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			IEnumerable<TacticalAbilityTarget> source = base.GetTargets(targetData, sourceActor, sourcePosition);
			if (targetData.TargetResult == PhoenixPoint.Common.Entities.TargetResult.Actor)
			{
				source = this.GetReloadOthersWeaponTargets(targetData, sourceActor, sourcePosition);
			}
			source = from t in source
			where t.TacticalItem.CommonItemData.CurrentCharges != 0 && t.Equipment.CommonItemData.CurrentCharges != t.Equipment.ChargesMax
			select t;
			Equipment equipmentSource = this.Source as Equipment;
			if (equipmentSource != null)
			{
				return from t in source
				where t.Equipment == equipmentSource && equipmentSource.IsCompatibleAmmo(t.TacticalItem)
				select t;
			}
			PhoenixPoint.Common.Entities.Items.Item itemSource = this.Source as PhoenixPoint.Common.Entities.Items.Item;
			if (itemSource != null)
			{
				return from t in source
				where t.TacticalItem == itemSource
				select t;
			}
			return source;
		}

		/// <summary>
		/// Returns the first item whose def is in the weapon's CompatibleAmmunition, or null.
		/// </summary>
		private TacticalItem FindAmmoClipForEquipment(Equipment equipment, InventoryComponent inventory)
		{
			List<TacticalItemDef> comparableAmmunition = equipment.ItemDef.CompatibleAmmunition.ToList<TacticalItemDef>();
			return (from item in inventory.Items.OfType<TacticalItem>()
			where comparableAmmunition.Contains(item.TacticalItemDef)
			select item).FirstOrDefault<TacticalItem>();
		}

		/// <summary>
		/// Prefers the selected equipment if it accepts the clip, otherwise the first compatible
		/// equipment, or null.
		/// </summary>
		private Equipment FindEquipmentForAmmoClip(TacticalItem ammoClip, EquipmentComponent equipmentComponent)
		{
			Equipment equipment = equipmentComponent.SelectedEquipment;
			if (!equipment.IsCompatibleWith(ammoClip))
			{
				equipment = (from eq in equipmentComponent.Equipments
				where eq.IsCompatibleWith(ammoClip)
				select eq).FirstOrDefault<Equipment>();
			}
			return equipment;
		}
	}
}
