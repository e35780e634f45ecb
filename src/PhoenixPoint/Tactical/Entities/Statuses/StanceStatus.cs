/*
 * Switches an actor into a stance while the status is applied. It can override the actor's
 * animation set, add stat modifications, add item-tag equipment modifications with this status as
 * their source, and set a special shader, then undo these on unapply. Every setting comes from
 * StanceStatusDef. Applied is read before base.OnApply so that a repeat application can be told
 * apart from the first.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class StanceStatus : TacStatus
	{

		private StanceStatusDef StanceStatusDef => BaseDef as StanceStatusDef;

		public override void OnApply(StatusComponent statusComponent)
		{
			// True on a re-application. The equipment modifications from the earlier apply are
			// then removed by source before being added again below. StatModifications, added only
			// on the first apply, stay as they are.
			bool needToSetModifiers = Applied;

			base.OnApply(statusComponent);

			if (StanceStatusDef.StanceAnimations)
			{
				TacticalActor.ActorAnimActions.TacActorAnimActionsDefOverride = StanceStatusDef.StanceAnimations;
				TacticalActor.ActorAnimActions.SetActiveNumberOfHands(TacticalActor.Equipments.SelectedEquipment);
			}

			if (needToSetModifiers)
			{
				foreach (var itemTagStatMod in StanceStatusDef.EquipmentsStatModifications)
				{
					TacticalActor.CharacterStats.TryGetStat(itemTagStatMod.EquipmentStatModification.TargetStat)?.RemoveStatModificationsWithSource(this);
				}
			}
			else
			{
				foreach (var itemTagStatMod in StanceStatusDef.StatModifications)
				{
					TacticalActor.Status.AddStatModification(itemTagStatMod.GetStatModification(this));
				}
			}
			
			TacticalActor.AddItemTagModifications(StanceStatusDef.EquipmentsStatModifications, this);

			if (StanceStatusDef.StanceShader != null)
			{
				TacticalActor.SetSpecialShader(StanceStatusDef.StanceShader);
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();

			// On a dead actor unapply stops here, so the animation override, stat modifications,
			// equipment modifications and shader are left in place.
			if (TacticalActor.IsDead)
			{
				return;
			}

			if (StanceStatusDef.StanceAnimations)
			{
				TacticalActor.ActorAnimActions.TacActorAnimActionsDefOverride = null;
				TacticalActor.ActorAnimActions.SetActiveNumberOfHands(TacticalActor.Equipments.SelectedEquipment);
			}

			foreach (var itemTagStatMod in StanceStatusDef.StatModifications)
			{
				TacticalActor.Status.RemoveStatModification(itemTagStatMod.GetStatModification(this));
			}
			
			TacticalActor.RemoveItemTagModifications(StanceStatusDef.EquipmentsStatModifications, this);

			if (StanceStatusDef.StanceShader != null)
			{
				TacticalActor.SetSpecialShader(null);
			}
		}
	}
}
