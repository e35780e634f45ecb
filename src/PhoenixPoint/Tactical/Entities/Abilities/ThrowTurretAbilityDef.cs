/*
 * Settings for the thrown turret: arc height relative to length, flight speed along the arc, the
 * slot whose attachment point launches it, the in-flight visual, and the animation event where the
 * throw pose is sampled.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

[CreateAssetMenu(fileName = "ThrowActorAbilityDef", menuName = "Defs/Abilities/Tactical/ThrowActorAbility")]
[SerializeType(InheritCustomCreateFrom = typeof(DeployTurretAbilityDef))]
public class ThrowTurretAbilityDef : DeployTurretAbilityDef
{
	[Header("Throw turret settings:")]
	public float HeightToLengthRatio = 1f;

	public float Speed = 7f;

	public ItemSlotDef GunPointSlotDef;

	public GameObject ActorInAirVisuals;

	public string ThrowEventName = "ActionDo";
}
