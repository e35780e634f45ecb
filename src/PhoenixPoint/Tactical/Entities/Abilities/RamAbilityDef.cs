/*
 * Asset settings read by RamAbility: the walkability agent whose nav area the ram path is cast on,
 * the starting force budget, the damage effect, the push force given to hit targets, and whether
 * carry weight replaces the effect's damage roll.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "RamAbilityDef", menuName = "Defs/Abilities/Tactical/Ram")]
	[DefTarget(typeof(RamAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class RamAbilityDef : TacticalAbilityDef
	{
		[Header("Ram Properties")]
		public string RamWalkabilityAgentName;

		public float RamForce;

		public DamageEffectDef DamageEffect;

		public float SoldierImpactForce;

		public bool UseWeightAsDamageValue;

		/// <summary>
		/// Used only with UseWeightAsDamageValue; carry weight 30 at the default gives 15 damage.
		/// </summary>
		public float WeightDamageMultiplier = 0.5f;

		[Tooltip("Only executed if navigation ends without a collision")]
		public bool ForwardHitOnNavigationEnd;
	}
}
