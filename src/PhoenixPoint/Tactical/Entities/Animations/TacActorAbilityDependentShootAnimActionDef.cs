/*
 * Narrows a shoot animation action so that it matches only shots made with one specific shoot
 * ability def, after the base shoot matching passes.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[CreateAssetMenu(fileName = "AbilityDependentShootAnimActionDef", menuName = "Defs/Animations/AbilityDependentShootAnimActionDef")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class TacActorAbilityDependentShootAnimActionDef : TacActorShootAnimActionDef
	{
		public ShootAbilityDef ShootAbility;

		public override bool Match(object context)
		{
			if (!base.Match(context))
			{
				return false;
			}
			// This direct cast throws if the context is not a ShootContext, and it is reached only
			// after base.Match returned true.
			ShootContext shootContext = (ShootContext)context;
			if (shootContext.ShootAbility == null)
			{
				return false;
			}
			return ShootAbility == shootContext.ShootAbility.ShootAbilityDef;
		}
	}
}
