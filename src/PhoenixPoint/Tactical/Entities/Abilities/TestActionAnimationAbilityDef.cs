/*
 * Def for the test animation ability, holding the clip that replaces the actor's default action
 * clip when the ability activates.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

[CreateAssetMenu(fileName = "TestActionAnimationAbilityDef", menuName = "Defs/Abilities/Tactical/TestActionAnimationAbilityDef")]
[DontCreateDefaultDefInstance]
[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
public class TestActionAnimationAbilityDef : TacticalAbilityDef
{
	public AnimationClip AnimationClip;
}
