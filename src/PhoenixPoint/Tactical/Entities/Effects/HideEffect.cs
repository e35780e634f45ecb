/*
 * Resolves the tactical actor behind the effect target and has the level's faction vision forget
 * it for all factions, logging an error and stopping when no actor is found.
 */
using Base.Defs;
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class HideEffect : Effect
	{
		public HideEffectDef HideEffectDef
		{
			get
			{
				return this.Def<HideEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			var tacticalActor = target.GameObject.transform.GetActorFromTransform<TacticalActorBase>();
			if (tacticalActor == null)
			{
				Debug.LogError($"Tactical actor not found in effect target! Effect: {HideEffectDef}, Source: {Source}");
				return;
			}
		  	// The flag is passed inverted from HideFromOwnFaction.
		  	Levels.TacticalFactionVision.ForgetForAll(tacticalActor, !HideEffectDef.HideFromOwnFaction);
		}
	}
}
