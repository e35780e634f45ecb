/*
 * Makes one actor known to another's faction, or to every faction, when the effect applies. The
 * source actor comes from the effect's source, and the target actor comes from the target's
 * parameter or its transform. RevealSourceToTarget decides which of the two is revealed and which
 * receives the knowledge. The def's KnownState is then added once through the faction vision
 * counters.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects {
    public class RevealEffect : Effect {
		public RevealEffectDef RevealEffectDef => this.Def<RevealEffectDef>();

		protected override void OnApply(EffectTarget target) {
			TacticalActorBase sourceTacticalActorBase = TacUtil.GetSourceTacticalActorBase(base.Source);
			// Throws only when no source actor resolves and the reveal goes to a single faction,
			// because that case needs the receiving faction.
			if (!(sourceTacticalActorBase != null || RevealEffectDef.RevealTarget != RevealEffectDef.RevealTargetType.TargetFaction))
			{
				throw new NullReferenceException($"Source actor from source '{base.Source}' is null");
			}
			// The target parameter is tried first; the actor on the target's transform is used
			// only when the parameter yields none.
			TacticalActorBase tacticalActorBase = TacUtil.GetSourceTacticalActorBase(target.Param) ?? TacUtil.GetActorFromTransform<TacticalActorBase>(target.GameObject.transform);
			if (tacticalActorBase == null)
			{
				if (TacUtil.GetSourceTacticalActorBase(target.Param) == null)
				{
					throw new NullReferenceException($"Target actor from source '{target.Param}' is null");
				}
				throw new NullReferenceException($"Target actor from transform '{target.GameObject.transform}' is null");
			}
			// With RevealSourceToTarget true, the source is revealed and the target's faction
			// receives it; when false, the roles swap.
			TacticalActorBase revealedActor = (RevealEffectDef.RevealSourceToTarget ? sourceTacticalActorBase : tacticalActorBase);
			TacticalActorBase receivingActor = (RevealEffectDef.RevealSourceToTarget ? tacticalActorBase : sourceTacticalActorBase);
			switch (RevealEffectDef.RevealTarget)
			{
			case RevealEffectDef.RevealTargetType.TargetFaction:
				// Adds one to the receiving faction's known counter for the revealed actor at the
				// def's KnownState.
				receivingActor.TacticalFaction.Vision.IncrementKnownCounter(revealedActor, RevealEffectDef.KnownState, 1, RevealEffectDef.NotifyChange);
				break;
			case RevealEffectDef.RevealTargetType.AllFactions:
				// The static call raises the counter for every faction, so the receiving actor is
				// not used here.
				TacticalFactionVision.IncrementKnownCounterToAll(revealedActor, RevealEffectDef.KnownState, 1, RevealEffectDef.NotifyChange);
				break;
			default:
				// Any RevealTarget value without a case is rejected with the def's name.
				throw new NotSupportedException(RevealEffectDef.name);
			}
		}
	}
}
