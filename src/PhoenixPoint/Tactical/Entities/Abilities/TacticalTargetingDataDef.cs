/*
 * Def asset that pairs the targeting settings for an ability's origin with those for its target.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

[CreateAssetMenu(fileName = "TacticalTargetingDataDef", menuName = "Defs/Abilities/Tactical/TacticalTargetingDataDef")]
public class TacticalTargetingDataDef : BaseDef
{
	public TacticalTargetData Origin;

	public TacticalTargetData Target;
}
