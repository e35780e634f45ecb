/*
 * Ability whose targets are always valid; it adds nothing else to TacticalAbility except typed
 * access to its def.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class RestrictedMovementAbility : TacticalAbility
	{
		public RestrictedMovementAbilityDef RestrictedMovementAbilityDef
		{
			get
			{
				return this.Def<RestrictedMovementAbilityDef>();
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return true;
			}
		}
	}
}
