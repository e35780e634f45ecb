/*
 * Holds the editor-set data for a damage-over-time status: which damage type it deals, whether a
 * limit is shown on the health bar and for which stat, whether damage lands on first application,
 * and a per-turn level reduction that defaults to one.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatusDef))]
	[CreateAssetMenu(fileName = "DamageOverTimeStatusDef", menuName = "Defs/Statuses/DamageOverTimeStatus")]
	public class DamageOverTimeStatusDef : TacEffectStatusDef
	{
		public DamageTypeBaseEffectDef DamageTypeDef;

		[Header("Healthbar Display")]
		public bool DisplayLimit;

		/// <summary>
		/// Shown in the inspector only while DisplayLimit is enabled.
		/// </summary>
		[ConditionalHideInInspector("DisplayLimit", false)]
		public StatModificationTarget TargetStatForLimit;

		[Header("DamageOverTimeStatusDef")]
		[Tooltip("If enabled damage effect will be applied when the status is first applied. (ex. when projectile hits the target)\nIf disabled damage will only be applied at turn start/end.")]
		public bool HasInitialDamageApplication = true;

		public int LowerLevelPerTurn = 1;
	}
}
