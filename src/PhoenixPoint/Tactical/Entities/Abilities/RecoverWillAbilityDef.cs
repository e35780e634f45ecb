/*
 * Asset setting for RecoverWillAbility: the percentage of maximum Will Points restored, limited to
 * 0–100 in the inspector, with a default of 50.
 */
using System;
using Base.Core;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Animations;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "RecoverWillAbilityDef", menuName = "Defs/Abilities/Tactical/RecoverWillAbility")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class RecoverWillAbilityDef : TacticalAbilityDef
	{
		[Range(0f, 100f)]
		public float WillPointsReturnedPerc = 50f;
	}
}
