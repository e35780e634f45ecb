/*
 * Opens the inventory view when activated. The ability stays usable without enough action points
 * or while off map, and its costs are charged only for a boxed true parameter.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.Entities;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class InventoryAbility : TacticalAbility
    {
        public InventoryAbilityDef InventoryAbilityDef
        {
            get
            {
                return (InventoryAbilityDef)this.BaseDef;
            }
        }

        public override bool HasValidTargets
        {
            get
            {
                return true;
            }
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            this.TacticalActor.TacticalLevel.View.ToInventoryViewState();
        }

        protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            // Adds these two states to whatever the caller already ignores before running the base
            // checks.
            return base.GetDisabledStateInternal(new IgnoredAbilityDisabledStatesFilter(filter, new AbilityDisabledState[]
            {
                AbilityDisabledState.NotEnoughActionPoints,
                AbilityDisabledState.OffMap
            }));
        }

        public override bool ShouldApplyCosts(object activateParam)
        {
            // A null or non-bool parameter gives false, as does false; only true gives true.
            bool? shouldApply = activateParam as bool?;
            return shouldApply != null && shouldApply.GetValueOrDefault();
        }

        public void ApplyCosts()
        {
            // Boxed true is the one parameter value ShouldApplyCosts accepts, so costs are charged
            // here.
            this.ApplyCosts((object)true);
        }
    }
}
