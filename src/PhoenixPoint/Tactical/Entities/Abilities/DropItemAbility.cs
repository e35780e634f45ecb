/*
 * Lets an actor drop an item into a drop container whose definition comes from the level's shared
 * data. The item is either the actor's selected equipment or the item the ability belongs to.
 * Targets come from the base targeting and are narrowed to the owning item when the ability sits
 * on an item. The no-charges and disabled-equipment checks are waived, so a drop stays possible in
 * those states.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Entities.Abilities;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class DropItemAbility : TacticalAbility
	{
		public DropItemAbilityDef DropItemAbilityDef
		{
			get
			{
				return (DropItemAbilityDef)this.BaseDef;
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return this.GetTargets().Any<TacticalAbilityTarget>();
			}
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			// When no target is passed, one is built from the source: an actor source drops its
			// selected equipment, and an item source drops itself.
			TacticalAbilityTarget tacticalAbilityTarget = parameter as TacticalAbilityTarget;
			if (tacticalAbilityTarget == null)
			{
				if (this.Source is TacticalActor)
				{
					tacticalAbilityTarget = new TacticalAbilityTarget
					{
						TacticalItem = this.TacticalActor.Equipments.SelectedEquipment
					};
				}
				else if (this.Source is TacticalItem)
				{
					tacticalAbilityTarget = new TacticalAbilityTarget
					{
						TacticalItem = (TacticalItem)this.Source
					};
				}
			}
			tacticalAbilityTarget.TacticalItem.Drop(this.TacticalActor.TacticalLevel.SharedData.DropDownItemContainerDef, null);
		}
        public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			IEnumerable<TacticalAbilityTarget> targets = base.GetTargets(targetData, sourceActor, sourcePosition).ToList<TacticalAbilityTarget>();
			if (this.Source is TacticalItem)
			{
				// An item-sourced ability only offers targets whose item is that same item,
				// compared by reference.
				return targets.Where((t) => (object)t.TacticalItem == this.Source);
			}
			return targets;
		}

		protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
		{
			IgnoredAbilityDisabledStatesFilter dropFilter = new IgnoredAbilityDisabledStatesFilter(filter, new AbilityDisabledState[]
			{
				AbilityDisabledState.NoMoreCharges,
				AbilityDisabledState.EquipmentIsDisabled
			});
			return base.GetDisabledStateInternal(dropFilter);
		}
	}
}
