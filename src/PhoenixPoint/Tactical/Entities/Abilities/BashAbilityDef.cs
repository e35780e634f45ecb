/*
 * Asset data for a bash. It sets which item supplies the bash, the damage payload, bash point and
 * trail transform names, charges spent, a melee tag that refuses tagged selected equipment, and an
 * optional hit event.
 */
using Base;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

[CreateAssetMenu(fileName = "BashAbilityDef", menuName = "Defs/Abilities/Tactical/BashAbility")]
[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
[DontCreateDefaultDefInstance]
public class BashAbilityDef : TacticalAbilityDef
{
	public enum BashingWith
	{
		SelectedEquipmentOrBareHands,
		SourceItem,
		SourceWeapon,
		SourceItemBashAspect
	}

	[Header("Bash Ability")]
	public uint ConsumedCharges;

	public BashingWith BashWith;

	public DamagePayload DamagePayload;

	public string BashPoint;

	/// <summary>
	/// Searched on the ability's Equipment during the swing; missing transforms show no trail.
	/// </summary>
	public string WeaponTrailExtPoint = "EXT_WeaponTrail";

	public string NoEquipmentBashPoint;

	public GameTagDef MeleeWeaponTagDef;

	public TacticalEventDef HitEvent;
}
