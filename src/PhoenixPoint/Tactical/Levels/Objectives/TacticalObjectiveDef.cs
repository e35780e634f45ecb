/*
 * Asset data for objectives: the effects applied on trigger, on completion, on reload when
 * completed and to the triggering actor.
 */
using Base.Defs;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Objectives
{
	[CreateAssetMenu(fileName = "TacticalObjectiveDef", menuName = "Defs/Levels/Objectives/TacticalObjectiveDef")]
	public class TacticalObjectiveDef : TacticalActorBaseDef
	{
		public EffectDef ObjectiveEffectOnTrigger;

		public EffectDef ObjectiveEffectOnComplete;

		public EffectDef ObjectiveEffectOnDeserializeIfCompleted;

		public EffectDef TriggeringActorEffect;

		/// <summary>
		/// When false, SetIsCompleted ignores every call.
		/// </summary>
		public bool CanBeCompleted = true;
	}
}
