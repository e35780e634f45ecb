/*
 * Settings for paralysis damage: the stat whose value divides the stack total, the
 * damage-over-time status whose full damage value counts as existing stacks, and the status
 * applied once the ratio reaches paralysis.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
	[CreateAssetMenu(fileName = "ParalysisDamageEffectDef", menuName = "Defs/Effects/ParalysisDamageEffect")]
	public class ParalysisDamageEffectDef : DamageEffectDef
	{
		[Header("Paralysis")]
		[Tooltip("Stat against which the check is made. Uses stat's current Value.")]
		public StatModificationTarget TargetStat;
		public DamageOverTimeStatusDef ParalysisStacksStatus;
		public ParalysedStatusDef ParalysedStatus;
	}
}
