/*
 * Definition for the zombified status: the ability granted to a zombified actor, the infected
 * status removed with it, and the per-turn share of endurance lost, limited to 0 to 1 in the
 * editor.
 */
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses;

[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
[CreateAssetMenu(fileName = "ZombifiedStatusDef", menuName = "Defs/Statuses/ZombifiedStatus")]
[DefTarget(typeof(ZombifiedStatus))]
public class ZombifiedStatusDef : DamageOverTimeStatusDef
{
	public AbilityDef ZombifiedAbilityDef;

	public InfectedStatusDef InfectedStatusDef;

	[Header("ZombifiedStatusDef")]
	[Tooltip("Life loss per turn as percentage of endurance(max HP) rounded up.")]
	[Range(0f, 1f)]
	public float HealthDegradationPercentage = 0.1f;
}
