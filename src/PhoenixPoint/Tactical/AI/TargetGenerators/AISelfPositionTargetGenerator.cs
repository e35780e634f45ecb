/*
 * Offers the actor's current position as a zero-length target. With a previous generator it makes
 * one such target per previous target, merged with that target and carrying its score, and with no
 * previous generator it makes one target scored 1.
 */
using System.Collections.Generic;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators;

[DefTarget(typeof(AISelfPositionTargetGenerator))]
[CreateAssetMenu(fileName = "SelfPosition_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/SelfPosition_AITargetGeneratorDef")]
public class AISelfPositionTargetGeneratorDef : AITargetGeneratorDef
{
}
public class AISelfPositionTargetGenerator : AITargetGenerator
{
	public AISelfPositionTargetGeneratorDef Def => (AISelfPositionTargetGeneratorDef)BaseDef;

	public override IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets)
	{
		TacticalActor tacticalActor = (TacticalActor)actor;
		// An empty previous list here yields no targets at all rather than a bare self target.
		if (prevGen != null)
		{
			foreach (AIScoredTarget prevGenTarget in prevGenTargets)
			{
				TacAITarget tacAITarget = new TacAITarget
				{
					Pos = tacticalActor.Pos,
					PathLength = 0f
				};
				tacAITarget.MergeWith(prevGenTarget.Target);
				AIScoredTarget scoredTarget = new AIScoredTarget
				{
					Target = tacAITarget,
					Score = prevGenTarget.Score
				};
				targets.Add(scoredTarget);
			}
			yield break;
		}
		TacAITarget selfTarget = new TacAITarget
		{
			Pos = tacticalActor.Pos,
			PathLength = 0f
		};
		AIScoredTarget ownScoredTarget = new AIScoredTarget
		{
			Target = selfTarget,
			Score = 1f
		};
		targets.Add(ownScoredTarget);
	}
}
