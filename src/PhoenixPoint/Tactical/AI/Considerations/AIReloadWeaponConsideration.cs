/*
 * Scores how urgently an AI actor should reload, given a target that carries a weapon. If the
 * target weapon still has charges, or its reload ability is missing or disabled, the score is 0.
 * Otherwise the score is the fraction of the actor's reloadable weapons that are empty and have an
 * enabled reload. IsReloadable decides which weapons enter that count: finite charges, compatible
 * ammunition, and a reload ability from the weapon's def granted for that weapon. CanBeReloaded
 * adds the check that this ability is enabled now.
 */
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    public class AIReloadWeaponConsideration : AIConsideration
    {
        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            var tacticalActor = actor as TacticalActor;
            var weapon = (target as TacAITarget).Equipment as Weapon;

            // An empty weapon that can be reloaded now is the only case that goes on to score
            // above 0.
            if (weapon.HasCharges || !CanBeReloaded(weapon))
            {
                return 0;
            }

            var reloadableWeapons = tacticalActor.Equipments.Equipments.OfType<Weapon>().Where(IsReloadable).ToList();

            // With no reloadable weapon there is nothing to divide by, so the score stays 0.
            if (reloadableWeapons.IsEmpty())
            {
                return 0;
            }


            // Example: three reloadable weapons, two of them empty with an enabled reload, give 2
            // / 3 ≈ 0.67.
            return reloadableWeapons.Where(x => !x.HasCharges && CanBeReloaded(x)).Count() / (float) reloadableWeapons.Count();
        }

        private bool IsReloadable(Weapon weapon)
        {
            if (weapon.InfiniteCharges)
            {
                return false;
            }

            if (!weapon.WeaponDef.CompatibleAmmunition.Any())
            {
                return false;
            }

            var reloadAbility = weapon.WeaponDef.Abilities.OfType<ReloadAbilityDef>().FirstOrDefault();

            if (reloadAbility == null)
            {
                return false;
            }

            // The ability must match both the def and the source weapon, so a reload ability with
            // the same def granted for another weapon does not count.
            return weapon.TacticalActor.GetAbilities<ReloadAbility>().Where(x => x.ReloadAbilityDef == reloadAbility && x.GetSource<Weapon>() == weapon).Any();
        }

        private bool CanBeReloaded(Weapon weapon)
        {
            var tacticalActor = weapon.TacticalActor;

            var reloadAbilityDef = weapon.WeaponDef.Abilities.OfType<ReloadAbilityDef>().FirstOrDefault();

            if (reloadAbilityDef == null)
            {
                return false;
            }

            ReloadAbility reloadAbility = null;

            reloadAbility = tacticalActor.GetAbilitiesFiltered<ReloadAbility>(x => x.AbilityDef == reloadAbilityDef && x.GetSource<Weapon>() == weapon).FirstOrDefault();

            if (reloadAbility == null)
            {
                return false;
            }

            // The filter makes IsEnabled ignore the disabled state the filter is named for, where
            // the equipment is not the selected one, so weapons that are not in hand can still
            // score.
            return reloadAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreEquipmentNotSelected);
        }
    }

    [DefTarget(typeof(AIReloadWeaponConsideration))]
    [CreateAssetMenu(fileName = "ReloadWeapon_ConsiderationDef", menuName = "Defs/AI/Considerations/ReloadWeapon_ConsiderationDef")]
    public class AIReloadWeaponConsiderationDef : AIConsiderationDef
    {
    }
}
