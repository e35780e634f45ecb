/*
 * Settings for the hurt reaction: whether health damage triggers it, whether it waits for other
 * abilities, whether status damage counts.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
public class TacticalHurtReactionAbilityDef : TacticalAbilityDef
{
	[Header("Hurt Reaction Ability")]
	public bool TriggerOnDamage = true;

	public bool WaitForOtherAbilities = true;

	public bool TriggerOnStatusDamage;
}
