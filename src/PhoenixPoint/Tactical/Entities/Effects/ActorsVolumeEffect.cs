/*
 * Expands one volume target into a separate target for each actor of the configured faction within
 * the volume's radius. Each copy keeps the original target data but points at that actor's game
 * object. Outside a tactical level it yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects;

public class ActorsVolumeEffect : VolumeEffect
{
	public ActorsVolumeEffectDef ActorsVolumeEffectDef => Base.Defs.DefineableExtensions.Def<ActorsVolumeEffectDef>(this);

	public override IEnumerable<EffectTarget> GetSingleTargets(EffectTarget target)
	{
		TacticalLevelController tacticalLevel = ((Component)GameUtl.CurrentLevel())?.GetComponent<TacticalLevelController>();
		if (tacticalLevel == null)
		{
			yield break;
		}
		float radius = GetRadius(target);
		// Distance runs from the target position to each actor's position with a 1E-05 tolerance,
		// so an actor exactly on the radius is included.
		List<TacticalActor> targets = tacticalLevel.GetTacticalFaction(ActorsVolumeEffectDef.TargetFaction).TacticalActors.Where((TacticalActor actor) => Base.Utils.Maths.Utl.LesserThanOrEqualTo((actor.Pos - target.Position).magnitude, radius, 1E-05f)).ToList();
		foreach (TacticalActor targetActor in targets)
		{
			EffectTarget singleTarget = target.Copy();
			singleTarget.GameObject = targetActor.gameObject;
			yield return singleTarget;
		}
	}
}
