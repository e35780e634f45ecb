/*
 * Settings for the zone-of-control status: which movers trigger it, which ability it runs, the
 * zone radius, whether the mover is slowed, and whether the owner targets itself. Validation logs
 * an error when both the ability and the trait are missing, when both are set, or when a linked
 * ability's targeting does not fit.
 */
using Base.Defs;
using Base.Entities.Effects.ApplicationConditions;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses;

[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
[CreateAssetMenu(fileName = "ZoneOfControlStatusDef", menuName = "Defs/Statuses/ZoneOfControlStatus")]
[DontCreateDefaultDefInstance]
public class TriggerAbilityZoneOfControlStatusDef : TacStatusDef
{
	[Header("Zone of Control Settings")]
	[Tooltip("List of conditions the actor which enters the zone of control must satisfy")]
	public EffectConditionDef[] TriggerConditions;

	public TacticalAbilityDef ExecuteAbility;

	[Tooltip("Will be ignored if empty.")]
	public string ExecuteAbilityWithTrait;

	[Tooltip("If set to -1 then the ability's range will be used instead.")]
	public float Range = 1f;

	[Tooltip("If disabled then the ability will not slow down the moved actor.")]
	public bool ApplyTimingScale = true;

	[Tooltip("Enabled - ability target will be applicant actor\nDisabled - target will be actor that entered the zone")]
	public bool TargetSelf;

	public override void ValidateObject()
	{
		base.ValidateObject();
		if (ExecuteAbility == null && Base.Global.IsNullOrEmpty(ExecuteAbilityWithTrait))
		{
			Debug.LogError(name + " requires an ability or trait to execute!", this);
		}
		if (!Base.Global.IsNullOrEmpty(ExecuteAbilityWithTrait) && ExecuteAbility != null)
		{
			Debug.LogError(name + " has both a trait entered and ability linked. Ability will be ignored and status will search for trait instead!", this);
		}
		if (!(ExecuteAbility == null))
		{
			TacticalTargetingDataDef targetingDataDef = ExecuteAbility.TargetingDataDef;
			if (TargetSelf && !targetingDataDef.Origin.TargetSelf)
			{
				Debug.LogError(name + " has enabled TargetSelf but the linked ability " + ExecuteAbility.name + " does not have origin targetting data with TargetsSelf enabled!", this);
			}
			// Passes if either the origin data or the target data yields an actor or
			// actor-and-position result.
			if (!(targetingDataDef.Origin.TargetResult == TargetResult.Actor || targetingDataDef.Origin.TargetResult == TargetResult.ActorAndPosition || targetingDataDef.Target.TargetResult == TargetResult.Actor || targetingDataDef.Target.TargetResult == TargetResult.ActorAndPosition))
			{
				Debug.LogError(name + " has linked ability " + ExecuteAbility.name + ", which does not target actors. Link an ability which can target actors.", this);
			}
		}
	}
}
