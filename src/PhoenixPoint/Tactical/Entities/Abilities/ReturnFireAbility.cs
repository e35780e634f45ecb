/*
 * Acts as a passive marker that a return-fire response is possible, and picks the attack that
 * carries it out. Depending on the def, that attack is either the Bash ability tied to this
 * ability's source or the default shoot ability of the chosen weapon. The weapon is the source
 * weapon, or the actor's selected weapon when there is none. The disabled state and target checks
 * both go through that chosen attack. Activating this ability itself throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class ReturnFireAbility : TacticalAbility
	{
		public ReturnFireAbilityDef ReturnFireDef => this.Def<ReturnFireAbilityDef>();

		public override bool HasValidTargets => true;

		public Weapon Weapon => GetSource<Weapon>() ?? TacticalActor.Equipments.SelectedWeapon;

		public BashAbility GetBashAbility() => TacticalActorBase.GetAbility<BashAbility>(Source);

		protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
		{
			// For a bash riposte, the ability is disabled when no Bash ability shares this
			// ability's source, or when Bash currently has no targets.
			if (ReturnFireDef.RiposteWithBashAbility)
			{
				BashAbility ability = GetBashAbility();
				if (ability == null)
				{
					return AbilityDisabledState.OtherAbilityNeeded;
				}
				// Enumerates the Bash ability's full target list to test whether any target is in
				// reach.
				IEnumerable<TacticalAbilityTarget> targets = ability.GetTargets();
				if (!targets.Any())
				{
					return AbilityDisabledState.OutOfAbilityRange;
				}
				return GetDisabledStateDefaults(filter);
			}
			ShootAbility shootAbility = GetDefaultShootAbility();
			// When NoSuitableEquipment is ignored and no shoot ability exists, only the default
			// checks apply.
			if (shootAbility == null)
			{
				return filter.IsStateIgnored(AbilityDisabledState.NoSuitableEquipment) ? GetDisabledStateDefaults(filter) : AbilityDisabledState.NoSuitableEquipment;
			}
			// Weapon checks come from the shoot ability, so return fire is disabled whenever that
			// weapon could not shoot.
			AbilityDisabledState weaponDisabledState = shootAbility.GetWeaponDisabledState(filter);
			if (weaponDisabledState != AbilityDisabledState.NotDisabled)
			{
				return weaponDisabledState;
			}
			// Proficiency is checked against the shoot ability's weapon, which may be the selected
			// weapon rather than a source weapon.
			if (!filter.IsStateIgnored(AbilityDisabledState.ActorIsNotProficient) && !TacticalActor.IsProficientWithEquipment(shootAbility.Weapon))
			{
				return AbilityDisabledState.ActorIsNotProficient;
			}
			return GetDisabledStateDefaults(filter);
		}

		/// <summary>
		/// Returns the right ability depending whether we're returning fire with a melee or a shooting attack.
		/// </summary>
		public IAttackAbility GetRetaliationAbility()
		{
			if (ReturnFireDef.RiposteWithBashAbility)
			{
				return GetBashAbility();
			}
			return GetDefaultShootAbility();
		}

		public ShootAbility GetDefaultShootAbility()
		{
			// Null when there is no source weapon and no selected weapon; callers treat a null
			// result as having no suitable equipment.
			if (Weapon == null)
			{
				return null;
			}
			return Weapon.DefaultShootAbility;
		}

		public override bool IsValidTarget(object parameter)
		{
			TacticalActorBase targetActor = parameter as TacticalActorBase;
			if (targetActor == null)
			{
				return false;
			}
			// A target is valid only when the chosen attack yields a ReturnFire target for it; a
			// missing attack ability gives false.
			return GetRetaliationAbility()?.GetAttackActorTarget(targetActor, AttackType.ReturnFire) != null;
		}

		/// <summary>
		/// ReturnFireAbility should never be used to Activate itself. If a ReturnFire is required call <see cref="GetRetaliationAbility"/> and call <see cref="IAttackAbility.Activate(object)"/> on the result.
		/// </summary>
		public override void Activate(object parameter = null)
		{
			// Always throws; callers must activate the result of GetRetaliationAbility instead.
			throw new NotSupportedException("ReturnFireAbility should not be executed, execute the result of GetShootAbility instead");
		}
	}
}
