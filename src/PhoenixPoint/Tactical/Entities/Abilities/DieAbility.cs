/*
 * Death handling for tactical actors: DieAbilityDef holds the settings, and DieAbility runs the
 * death as an action whose IsEnabled always returns true. The action stops navigation, drops or
 * destroys items, applies the death effect, updates and leaves any mount, and clears the actor's
 * statuses. It then waits a frame and either hides or destroys the actor. Subclasses can override
 * Die, DropItems and PostProcessDeath to extend this sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Common.Entities.Addons;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "DieAbilityDef", menuName = "Defs/Abilities/Tactical/Die/Die")]
	[DefTarget(typeof(DieAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class DieAbilityDef : TacticalAbilityDef
	{
		[Header("DieAbilityDef")]
		public EffectDef DeathEffect;

		[Tooltip("Statuses to apply to the mount if mounted")]
		public TacStatusDef[] StatusesToApplyToMount;

		[Tooltip("Statuses to unapply from the mount if mounted")]
		public TacStatusDef[] StatusesToUnapplyFromMount;

		[Tooltip("Enable to leave behind an unwalkable space.")]
		public bool BodyBlocksNav;

		[Tooltip("Disables (hides) the model after death without removing the TacticalActor from the scene.")]
		public bool MakeBodyInvisible;

		/// <summary>
		/// When set, every droppable item is destroyed instead of being dropped or handed to a
		/// mount.
		/// </summary>
		public bool DestroyItems;
	}
}

namespace PhoenixPoint.Tactical.Entities.Abilities
{

	public class DieAbility : TacticalAbility
	{
		public DieAbilityDef DieAbilityDef
		{
			get
			{
				return this.Def<DieAbilityDef>();
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return true;
			}
		}

		public override bool IsEnabled(IAbilityDisabledStatesFilter filter = null)
		{
			return true;
		}

		public override void Activate(object parameter)
		{
			base.Activate(parameter);
			// Removes the timing scale keyed to this actor before the death action plays.
			this.TacticalActorBase.TimingScale.RemoveScale(this.TacticalActorBase);
			base.PlayAction((PlayingAction action) => this.Die(action), parameter);
		}

		protected virtual IEnumerator<NextUpdate> Die(PlayingAction action)
		{
			// Navigation is stopped, and waited on until it has stopped, before anything else, so
			// the actor is not moving while items drop and it is removed.
			yield return Timing.Call(this.StopNavigation(), null);
			this.DropItems();
			this.SpawnDeathEffect();
			this.TryApplyStatusesToMount();
			this.TryUnapplyStatusesFromMount();
			this.TryUnmount();
			// Status may be null, and then the clearing step is skipped.
			if (this.TacticalActorBase.Status != null)
			{
				this.TacticalActorBase.Status.UnapplyAllStatuses();
			}
			// One frame passes before the actor is hidden or destroyed.
			yield return NextUpdate.NextFrame;
			this.PostProcessDeath();
			yield break;
		}

		protected IEnumerator<NextUpdate> StopNavigation()
		{
			if (this.IsTacticalActor && this.TacticalActor.TacticalNav != null && this.TacticalActor.TacticalNav.IsNavigating)
			{
				yield return this.TacticalActor.Timing.Call(this.TacticalActor.TacticalNav.StopAndWaitUntilStopped(StopReason.NavigationCanceled), null);
			}
			yield break;
		}

		public virtual void PostProcessDeath()
		{
			// A hidden body stays in the scene as an inactive object; otherwise the actor is
			// destroyed. In both cases the actor stops carving the nav mesh.
			if (this.DieAbilityDef.MakeBodyInvisible)
			{
				this.Actor.gameObject.SetActive(false);
			}
			else
			{
				ActorSpawner.DestroyActor(this.Actor);
			}
			this.TacticalActorBase.NavigationComponent.SetShouldCarveNavMesh(false);
		}

		protected bool TryApplyStatusesToMount()
		{
			// Each mount helper returns false and does nothing when there is no mount. The two
			// status helpers also do this when their list is null or empty.
			if (this.TacticalActorBase.Mount == null)
			{
				return false;
			}
			if (this.DieAbilityDef.StatusesToApplyToMount == null || this.DieAbilityDef.StatusesToApplyToMount.Length == 0)
			{
				return false;
			}
			foreach (TacStatusDef statusDef in this.DieAbilityDef.StatusesToApplyToMount)
			{
				this.TacticalActorBase.Mount.TacticalActorBase.Status.ApplyStatus(statusDef, null, null);
			}
			return true;
		}

		protected bool TryUnapplyStatusesFromMount()
		{
			if (this.TacticalActorBase.Mount == null)
			{
				return false;
			}
			if (this.DieAbilityDef.StatusesToUnapplyFromMount == null || this.DieAbilityDef.StatusesToUnapplyFromMount.Length == 0)
			{
				return false;
			}
			foreach (TacStatusDef tacStatusDef in this.DieAbilityDef.StatusesToUnapplyFromMount)
			{
				// The statuses are copied with ToList so that unapplying them does not change the
				// sequence being walked. Every status whose name matches the def's effect name is
				// removed.
				foreach (Status status in this.TacticalActorBase.Mount.TacticalActorBase.Status.GetStatusesByName(tacStatusDef.EffectName).ToList<Status>())
				{
					this.TacticalActorBase.Mount.TacticalActorBase.Status.UnapplyStatus(status);
				}
			}
			return true;
		}

		protected bool TryUnmount()
		{
			if (this.TacticalActorBase.Mount == null)
			{
				return false;
			}
			// Releases the mount's mounted status for this rider.
			this.TacticalActorBase.Mount.UnapplyMountedStatus(this.TacticalActorBase);
			return true;
		}

		protected virtual void DropItems()
		{

			// In destroy mode, each droppable item is removed from its inventory, if it has one,
			// before it is destroyed.
			if (DieAbilityDef.DestroyItems)
			{
				Debug.Log($"Destroying all items for on actor death {TacticalActorBase}");
				foreach (var item in GetDroppableItems())
				{
					item.InventoryComponent?.RemoveItem(item);
					item.Destroy();
				}
			}
			else
			{

				// When there is a mount, items that survive go to the mount's inventory instead of
				// the ground.
				InventoryComponent inventoryComponent = TacticalActorBase.Mount?.TacticalActorBase?.Inventory;
				if (inventoryComponent != null)
				{
					foreach (TacticalItem item in GetDroppableItems())
					{

						// In this branch, body parts and items that are not in an inventory are
						// left where they are.
						if (item.IsBodyPart || item.InventoryComponent == null)
						{

							continue;
						}
						item.InventoryComponent.RemoveItem(item);
						if (ShouldDestroyItem(item))
						{
							item.Destroy();
							continue;
						}
						inventoryComponent.AddItem(item, null);
					}
				}
				else
				{
					// When there is no mount, each item is either destroyed by the roll or dropped
					// into the level's fall-down item container.
					foreach (var item in GetDroppableItems())
					{

						if (ShouldDestroyItem(item))
						{
							item.InventoryComponent?.RemoveItem(item);
							item.Destroy();
						}
						else
						{
							item.Drop(base.TacticalActorBase.TacticalLevel.SharedData.FallDownItemContainerDef, null);
						}
					}
				}
			}
		}


		protected bool ShouldDestroyItem(TacticalItem item)
		{
			// Player-controlled actors never lose items to the roll.
			if (base.TacticalActor.IsControlledByPlayer)
			{
				return false;
			}
			// The roll is 0 to 99. With DestroyOnActorDeathPerc at 30, rolls of 0 to 29 destroy
			// the item, a 30% chance. A value of 0 never destroys and 100 always does.
			int roll = base.TacticalActorBase.SharedData.Random.Next(0, 100);
			bool shouldDestroy = roll < item.TacticalItemDef.DestroyOnActorDeathPerc;
			if (shouldDestroy)
			{
				Debug.Log(string.Format("Will destroy item {0} on actor death {1}.", item, base.TacticalActorBase) + string.Format(" Drop item roll: {0}%; Item destroy chance: {1}%", roll, item.TacticalItemDef.DestroyOnActorDeathPerc) + " (drop item roll < destroy percent)");
			}
			return shouldDestroy;
		}

		protected List<TacticalItem> GetDroppableItems()
		{
			List<TacticalItem> droppableItems = new List<TacticalItem>();
			// Gathers hidden items flagged DropOnActorDeath from every inventory on the actor and
			// its children, then adds addon items whose def has the flag.
			IEnumerable<TacticalItem> inventoryItems = from item in base.TacticalActorBase.GetComponentsInChildren<InventoryComponent>().SelectMany((InventoryComponent ic) => ic.Items).OfType<TacticalItem>()
			where !item.IsVisible
			where item.DropOnActorDeath
			select item;
			droppableItems.AddRange(inventoryItems);
			if (base.TacticalActorBase.AddonsManager != null)
			{
				IEnumerable<TacticalItem> addonItems = from item in base.TacticalActorBase.AddonsManager.RootAddon.OfType<TacticalItem>()
				where item.TacticalItemDef.DropOnActorDeath
				select item;
				droppableItems.AddRange(addonItems);
			}
			return droppableItems;
		}

		protected void SpawnDeathEffect()
		{
			// Checks for null first, then uses Unity's object truth test, which also treats a
			// destroyed def as absent.
			if (this.DieAbilityDef.DeathEffect == null)
			{
				return;
			}
			if (this.DieAbilityDef.DeathEffect)
			{
				// The origin falls back to this ability when the ability has no source.
				Effect.Apply(base.Repo, this.DieAbilityDef.DeathEffect, TacUtil.GetActorEffectTarget(this.TacticalActorBase, null), this.Source ?? this);
			}
		}
	}
}
