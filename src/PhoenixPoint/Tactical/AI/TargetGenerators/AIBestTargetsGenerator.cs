/*
 * Picks from the previous generator's scored targets. A negative ResultsToGet passes them all
 * through. Otherwise it takes that many, either the highest scored or after a shuffle. An empty
 * input list yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators;

[DefTarget(typeof(AIBestTargetsGenerator))]
[CreateAssetMenu(fileName = "BestTargets_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/BestTargets_AITargetGeneratorDef")]
public class AIBestTargetsGeneratorDef : AITargetGeneratorDef
{
	/// <summary>
	/// Ignored when ResultsToGet is negative.
	/// </summary>
	public bool Shuffle;

	[Tooltip("If < 0, gets all previously generated targets")]
	public int ResultsToGet = 1;
}
public class AIBestTargetsGenerator : AITargetGenerator
{
	public AIBestTargetsGeneratorDef AIBestTargetsGeneratorDef => BaseDef as AIBestTargetsGeneratorDef;

	public override IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets)
	{
		if (prevGenTargets.Count == 0)
		{
			yield break;
		}
		if (AIBestTargetsGeneratorDef.ResultsToGet < 0)
		{
			targets.AddRange(prevGenTargets.Select((AIScoredTarget x) => x));
		}
		else if (!AIBestTargetsGeneratorDef.Shuffle)
		{
			// LINQ OrderBy is stable, so equal scores keep their input order. Example: scores 0.2,
			// 0.9, 0.9 with ResultsToGet 2 return both 0.9 targets in their original order. A
			// ResultsToGet of 0 adds nothing.
			targets.AddRange((from x in prevGenTargets
				orderby x.Score descending
				select x).Take(AIBestTargetsGeneratorDef.ResultsToGet).Select((AIScoredTarget x) => x));
		}
		else
		{
			targets.AddRange(prevGenTargets.Shuffle().Take(AIBestTargetsGeneratorDef.ResultsToGet).Select((AIScoredTarget x) => x));
		}
	}
}
