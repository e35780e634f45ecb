/*
 * Definition naming the ability that the effect triggers, and whether it skips waiting for
 * abilities already executing.
 */
using Base.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects;

[CreateAssetMenu(fileName = "ActivateAbilityEffectDef", menuName = "Defs/Effects/ActivateAbilityEffect")]
public class ActivateAbilityEffectDef : Base.Entities.Effects.EffectDef
{
	public AbilityDef AbilityDef;

	public bool ActivateImmediately;
}
