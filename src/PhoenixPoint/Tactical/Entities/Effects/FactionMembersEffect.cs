/*
 * Expands one actor target into a target for each tactical actor of a faction and passes the
 * original param on to each. The faction is the def's, or the actor's own when the def sets none.
 */
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class FactionMembersEffect : MultiTargetEffect
	{
		public FactionMembersEffectDef FactionMembersEffectDef => this.Def<FactionMembersEffectDef>();
		public TacticalFactionDef TargetFactionDef => this.FactionMembersEffectDef.TargetFactionDef;


		public override IEnumerable<EffectTarget> GetSingleTargets(EffectTarget target)
		{
			TacticalActorBase actor = target.GameObject.GetComponent<TacticalActorBase>();
			// A target without a TacticalActorBase yields no targets.
			if (actor == null)
				yield break;

			TacticalFactionDef faction = TargetFactionDef ?? actor.TacticalFaction.TacticalFactionDef;
			var actors = from x in actor.TacticalLevel.Map.GetTacActors<TacticalActor>(faction)
						 where !FactionMembersEffectDef.IgnoreTargetActor || x != actor
						 select x into a
						 select a;
			// The members are listed before any is yielded, so the set is fixed at the first step
			// of iteration.
			var members = actors.ToList<TacticalActor>();
			foreach (TacticalActor member in members)
			{
				yield return member.GetActorEffectTarget(target.Param);
			}
			yield break;
		}
	}
}
