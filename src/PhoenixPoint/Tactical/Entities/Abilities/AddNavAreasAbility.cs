/*
 * Grants the actor extra navigation areas while the ability is attached. When the ability is
 * added, the def's area names are passed to the actor's navigation component. When removal starts,
 * the same names are removed again. Both steps are skipped if the actor has no navigation
 * component.
 */
using Base;
using Base.Defs;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using Base.Utils;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class AddNavAreasAbility : TacticalAbility
    {
        public AddNavAreasAbilityDef AddNavAreasAbilityDef => this.Def<AddNavAreasAbilityDef>();

        /// <summary>
        /// Always reports valid targets, so this ability never fails a target check.
        /// </summary>
        public override bool HasValidTargets => true;

        public override void AbilityAdded()
        {
            base.AbilityAdded();
            if (TacticalActorBase.NavigationComponent)
            {
                TacticalActorBase.NavigationComponent.AddNavAreas(AddNavAreasAbilityDef.NavAreas);
            }
        }

        public override void AbilityRemovingStart()
        {
            base.AbilityRemovingStart();
            if (TacticalActorBase.NavigationComponent)
            {
                TacticalActorBase.NavigationComponent.RemoveNavAreas(AddNavAreasAbilityDef.NavAreas);
            }
        }
    }
}
