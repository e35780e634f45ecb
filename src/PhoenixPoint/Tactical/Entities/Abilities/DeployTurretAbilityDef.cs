/*
 * Asset definition for DeployTurretAbility that adds two settings to the spawn settings: the tag a
 * selected item needs, and the status def that holds saved turret instance data.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Eventus;
using Base.Core;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "DeployTurretAbilityDef", menuName = "Defs/Abilities/Tactical/SpawnActor/DeployTurretAbility")]
	[DontCreateDefaultDefInstance]
	[DefTarget(typeof(DeployTurretAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(SpawnActorAbilityDef))]
	public class DeployTurretAbilityDef : SpawnActorAbilityDef
	{
		/// <summary>
		/// The selected equipment must carry this tag, or the ability reports EquipmentNotSelected.
		/// </summary>
		public GameTagDef TurretItemTag;

		/// <summary>
		/// Status def that is searched for saved instance data matching the deployed item.
		/// </summary>
		public InstanceDataHolderStatusDef InstanceDataHolderStatusDef;
	}
}
