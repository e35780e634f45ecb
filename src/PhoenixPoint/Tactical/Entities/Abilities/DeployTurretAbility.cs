/*
 * Spawn ability that places a turret actor from the selected equipment item and then moves that
 * item into the new actor's inventory. The item is captured when the spawn coroutine starts.
 * GetActorInstanceData and OnActorSpawned both read it, and OnActorSpawned clears it. If the
 * deployer holds a stored instance-data status for the same item def, that saved data is reused in
 * place of fresh data.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Levels.Nav;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{

	public class DeployTurretAbility : SpawnActorAbility
	{
		/// <summary>
		/// This is set only between the start of SpawnActorCrt and OnActorSpawned, and is null at
		/// other times.
		/// </summary>
		private TacticalItem _turretItem;

		public DeployTurretAbilityDef DeployTurretAbilityDef
		{
			get
			{
				return (DeployTurretAbilityDef)base.BaseDef;
			}
		}

		public override int DisplayPriority
		{
			get
			{
				return this.AdjustDisplayPriority(base.DisplayPriority);
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				// The ability is usable only if at least one target passes the stand check in
				// GetTargets.
				return this.GetTargets().Any<TacticalAbilityTarget>();
			}
		}

		protected override TacActorInstanceData GetActorInstanceData(Vector3 deployPos)
		{
			TacActorInstanceData actorInstanceData = base.GetActorInstanceData(deployPos);
			// Finds a stored-data status whose source is the same item def as the turret being
			// deployed.
			InstanceDataHolderStatus instanceDataHolderStatus = (from x in this.TacticalActor.Status.GetStatuses<InstanceDataHolderStatus>(this.DeployTurretAbilityDef.InstanceDataHolderStatusDef)
			where x.Source as TacticalItemDef == this._turretItem.TacticalItemDef
			select x).FirstOrDefault<InstanceDataHolderStatus>();
			if (instanceDataHolderStatus == null)
			{
				return actorInstanceData;
			}
			TacActorInstanceData tacActorInstanceData = instanceDataHolderStatus.ActorInstanceData as TacActorInstanceData;
			if (tacActorInstanceData == null)
			{
				return actorInstanceData;
			}
			// Keeps the saved data but moves it to the newly computed position and rotation. It
			// then removes the status, so the saved data is used once.
			tacActorInstanceData.Pos = actorInstanceData.Pos;
			tacActorInstanceData.Rot = actorInstanceData.Rot;
			this.TacticalActor.Status.UnapplyStatus(instanceDataHolderStatus);
			return tacActorInstanceData;
		}

		protected override IEnumerator<NextUpdate> SpawnActorCrt(PlayingAction action)
		{
			// Captured before the base spawn runs, because the overrides that the base spawn calls
			// read this field.
			this._turretItem = base.SelectedEquipment;
			yield return this.TacticalActor.Timing.Call(base.SpawnActorCrt(action), null);
			yield break;
		}

		protected override IEnumerator<NextUpdate> OnActorSpawned(TacticalActor spawnedActor)
		{
			// Moves the item from the deployer to the spawned turret before clearing the field.
			this.TacticalActor.Equipments.RemoveItem(this._turretItem);
			spawnedActor.Inventory.AddItem(this._turretItem, null);
			this._turretItem = null;
			return base.OnActorSpawned(spawnedActor);
		}

		protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
		{
			// Reports EquipmentNotSelected unless the selected item carries the turret tag, or
			// unless the filter ignores that state.
			if ((base.SelectedEquipment == null || !base.SelectedEquipment.GameTags.Contains(this.DeployTurretAbilityDef.TurretItemTag)) && !filter.IsStateIgnored(AbilityDisabledState.EquipmentNotSelected))
			{
				return AbilityDisabledState.EquipmentNotSelected;
			}
			return base.GetDisabledStateInternal(filter);
		}

		public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			// Drops targets at positions where the source actor's perception says it cannot stand.
			return from t in base.GetTargets(targetData, sourceActor, sourcePosition)
			where sourceActor.TacticalPerceptionBase.CanStandAt(t.PositionToApply, default(NavAreas?))
			select t;
		}

		/// <summary>
		/// Lowers the priority by one when the source is the actor's selected equipment, so 10
		/// becomes 9. Otherwise the priority is unchanged.
		/// </summary>
		private int AdjustDisplayPriority(int displayPriority)
		{
			Equipment equipment = null;
			if (this.TacticalActor != null)
			{
				equipment = this.TacticalActor.Equipments.SelectedEquipment;
			}
			Equipment source = base.GetSource<Equipment>();
			if (equipment != null && equipment == source)
			{
				return displayPriority - 1;
			}
			return displayPriority;
		}
	}
}
