/*
 * Asset settings for ReleaseControlAbility, holding a MindControlStatusDef reference under its own
 * inspector header.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "ReleaseControlAbilityDef", menuName = "Defs/Abilities/Tactical/ReleaseControlAbility")]
	[DefTarget(typeof(ReleaseControlAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class ReleaseControlAbilityDef : TacticalAbilityDef
	{
		[Header("Release Control Ability")]
		public MindControlStatusDef MindControlStatusDef;
	}

}
