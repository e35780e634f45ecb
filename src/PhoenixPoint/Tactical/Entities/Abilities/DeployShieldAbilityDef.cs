/*
 * Asset definition for DeployShieldAbility that names the status applied when the shield is
 * deployed.
 */
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "DeployShieldAbilityDef", menuName = "Defs/Abilities/Tactical/DeployShield")]
	[DefTarget(typeof(DeployShieldAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class DeployShieldAbilityDef : TacticalAbilityDef
	{
		public ShieldDeployedStatusDef ShieldDeployedStatusDef;
	}
}
