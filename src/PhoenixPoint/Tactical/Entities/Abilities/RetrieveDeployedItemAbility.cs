/*
 * Lets an actor pick up a deployed item actor that carries at least one inventory item and has the
 * tag set in the def. Activation runs a coroutine that turns the user toward the item and plays
 * the user's action animation. It then moves the item's first inventory item into the user's
 * inventory, carrying over the deployed actor's health. The deployed actor's instance data goes
 * into a status on the user. Finally it applies the def's removal effect to the deployed actor.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities;
using Base.Entities.Effects;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class RetrieveDeployedItemAbility : TacticalAbility
	{
		public RetrieveDeployedItemAbilityDef RetrieveDeployedItemAbilityDef => (RetrieveDeployedItemAbilityDef)BaseDef;

		public override bool HasValidTargets => GetTargets().Any();


		public override void Activate(object parameter)
		{
			base.Activate(parameter);
			PlayAction(RetrieveTurretCrt, parameter);
		}

		protected virtual IEnumerator<NextUpdate> RetrieveTurretCrt(PlayingAction action)
		{
			// The action parameter is expected to be a TacticalAbilityTarget whose Actor is the
			// deployed item being retrieved.
			TacticalActorBase deployedItemActor = ((TacticalAbilityTarget)action.Param).Actor;
			// A unit direction from the user toward the item; the user and, when animated, the
			// item both turn to face along it.
			Vector3 facingTgt = (deployedItemActor.Pos - TacticalActorBase.Pos).normalized;
			if (RetrieveDeployedItemAbilityDef.PlayRetrievalAnimation)
			{
				// Started without being awaited, so the item turns at the same time as the user
				// instead of before it.
				Timing.Start(deployedItemActor.NavigationComponent.Face(facingTgt, false, false));
			}
			yield return Timing.Call(TacticalActor.TacticalNav.Face(facingTgt));
			yield return Timing.Call(DoActionAnimation(true));
			if (RetrieveDeployedItemAbilityDef.PlayRetrievalAnimation)
			{
				deployedItemActor.OverrideDefaultActionAnimationClip(this);
				deployedItemActor.GetAbility<PlayActionAnimationAbility>().Activate();
			}
			// Only the first inventory item is retrieved; the target filter only admits actors
			// with at least one item.
			TacticalItem retrievedEquipment = (TacticalItem)deployedItemActor.Inventory.Items.FirstOrDefault();
			deployedItemActor.Inventory.RemoveItem(retrievedEquipment);
			// Copies the deployed actor's current health onto the item, so damage taken while
			// deployed stays with the item.
			retrievedEquipment.GetHealth().Set(deployedItemActor.GetHealth());
			TacticalActor.Inventory.AddItem(retrievedEquipment, this);
			Weapon firstAddon = deployedItemActor.AddonsManager.RootAddon.OfType<Weapon>().FirstOrDefault();
			InstanceDataHolderStatus instanceDataHolderStatus = TacticalActor.Status.ApplyStatus<InstanceDataHolderStatus>(RetrieveDeployedItemAbilityDef.InstanceDataHolderStatusDef, retrievedEquipment.TacticalItemDef);
			TacActorInstanceData tacActorInstanceData = deployedItemActor.SerializationData as TacActorInstanceData;
			ItemData firstAddonData = firstAddon.ToItemData();
			// Ability traits are cleared before the deployed actor's data is stored on the user's
			// status.
			tacActorInstanceData.AbilityTraits = null;
			// Matches on ItemDef, so retrieving an actor whose data already lists this weapon does
			// not add a second entry.
			if (!tacActorInstanceData.EquipmentItems.Any((ItemData x) => x.ItemDef == firstAddonData.ItemDef))
			{
				tacActorInstanceData.EquipmentItems.Add(firstAddonData);
			}
			instanceDataHolderStatus.ActorInstanceData = tacActorInstanceData;
			if (RetrieveDeployedItemAbilityDef.PlayRetrievalAnimation)
			{
				// Waits only when the item plays its own animation, so the removal effect does not
				// cut that animation short.
				yield return Timing.Call(WaitForActionAnimationEnd());
			}
			EffectTarget actorEffectTarget = TacUtil.GetActorEffectTarget(deployedItemActor);
			// Applied last, after the item, health and instance data have been taken from the
			// deployed actor.
			Effect.Apply(Repo, RetrieveDeployedItemAbilityDef.RemoveActorEffect, actorEffectTarget, this);
		}

		protected override bool TargetFilterPredicate(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, TacticalActorBase targetActor, Vector3 targetPosition)
		{
			// Rejects actors with no inventory, an empty inventory or without the deployed-item
			// tag before the base range and visibility checks run.
			if (!(targetActor.Inventory == null) && targetActor.Inventory.Items.Any() && targetActor.HasGameTag(RetrieveDeployedItemAbilityDef.DeployedItemActorClassTag))
			{
				return base.TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetPosition);
			}
			return false;
		}
	}
}
