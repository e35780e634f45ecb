/*
 * Turns the actor's reachable movement positions into AI targets, one batch per previous-generator
 * target or a single batch when there is no previous generator. The move ability comes from the
 * def or defaults to MoveAbility, and generation stops early if that ability is disabled for
 * reasons other than the two ignored states. Each batch drops positions whose path length exceeds
 * the action-point-scaled zone range and, optionally, positions without cover. It can also add the
 * actor's own tile. Targets built from a previous target merge its data and inherit its score,
 * otherwise they score 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators;

[DefTarget(typeof(AIActorMovementZoneTargetGenerator))]
[CreateAssetMenu(fileName = "ActorMovementZone_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/ActorMovementZone_AITargetGeneratorDef")]
public class AIActorMovementZoneTargetGeneratorDef : AITargetGeneratorDef
{
	/// <summary>
	/// When set, positions are sorted by x then z and every odd index in that order is skipped,
	/// halving the candidate count.
	/// </summary>
	public bool DiscardEverySecondPosition;

	/// <summary>
	/// Adds the actor's current position as a zero-length target after the movement positions,
	/// subject to the cover check when cover is required.
	/// </summary>
	public bool IncludeSelfActorPosition;

	/// <summary>
	/// Keeps only positions where the map reports at least one cover around the actor's perception
	/// height, and changes how a partial zone range is computed.
	/// </summary>
	public bool PositionsWithCoverOnly;

	public TacticalAbilityDef MoveAbilityDef;

	[Range(0f, 1f)]
	[Tooltip("0 means no zone, 0.5 means half movement zone, 1 means full movement zone")]
	public float ZoneRange = 1f;
}
public class AIActorMovementZoneTargetGenerator : AITargetGenerator
{
	/// <summary>
	/// The ability still counts as enabled when it is off only because the actor is disabled or has
	/// no valid target.
	/// </summary>
	private readonly IgnoredAbilityDisabledStatesFilter _ignoredDisabledStatesFilter = new IgnoredAbilityDisabledStatesFilter(AbilityDisabledState.ActorIsDisabled, AbilityDisabledState.NoValidTarget);

	public AIActorMovementZoneTargetGeneratorDef Def => (AIActorMovementZoneTargetGeneratorDef)BaseDef;

	public override IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets)
	{
		TacticalActor tacticalActor = (TacticalActor)actor;
		IMoveAbility moveAbility;
		// A configured move ability must exist on the actor and implement IMoveAbility, otherwise
		// generation throws rather than silently producing nothing.
		if (Def.MoveAbilityDef != null)
		{
			TacticalAbility ability = tacticalActor.GetAbilityWithDef<TacticalAbility>(Def.MoveAbilityDef);
			if (ability == null)
			{
				throw new InvalidOperationException($"{((UnityEngine.Object)tacticalActor).name} doesn't have {((UnityEngine.Object)Def.MoveAbilityDef).name}");
			}
			moveAbility = ability as IMoveAbility;
			if (moveAbility == null)
			{
				throw new InvalidOperationException($"{((UnityEngine.Object)Def.MoveAbilityDef).name} is not an IMoveAbility");
			}
		}
		else
		{
			moveAbility = tacticalActor.GetAbility<MoveAbility>();
		}
		if (!moveAbility.IsEnabled(_ignoredDisabledStatesFilter))
		{
			yield break;
		}
		// With no previous generator the loop runs once with a null previous target; with one it
		// runs once per previous target, and not at all if that list is empty.
		int count = ((prevGen != null) ? prevGenTargets.Count() : 1);
		TacticalPathRequest aiPathRequest = tacticalActor.TacticalLevel.GetAiPathRequest(tacticalActor, tacticalActor.AIActor.MaxPathLength);
		// The target data is computed once from a single path request and re-enumerated for every
		// previous target.
		IEnumerable<MoveAbilityTargetData> targetsData = moveAbility.GetTargetsData(aiPathRequest);
		for (int i = 0; i < count; i++)
		{
			AIScoredTarget prevScoredTarget = ((prevGen != null) ? prevGenTargets[i] : null);
			float normalizedZoneRange = moveAbility.GetNormalizedZoneRange(Def.ZoneRange);
			float maxMoveAndActRange;
			// When cover is required and the zone is less than full (with 0.01 tolerance), the
			// range leaves room for the most expensive equipment use instead. Example:
			// MaxActionPointCost 4 and a largest FractApToUse of 0.25 give 4 × 0.75 = 3.
			// Otherwise, a normalized range of 0.5 gives 4 × 0.5 = 2.
			if (Def.PositionsWithCoverOnly && Utl.LesserThan(normalizedZoneRange, 1f, 0.01f))
			{
				maxMoveAndActRange = moveAbility.MaxActionPointCost * GetMinNormalizedZoneRange(tacticalActor);
			}
			else
			{
				maxMoveAndActRange = moveAbility.MaxActionPointCost * normalizedZoneRange;
			}
			if (Def.DiscardEverySecondPosition)
			{
				targetsData = from t in targetsData
					orderby t.Position.x, t.Position.z
					select t;
			}
			int positionIndex = -1;
			foreach (MoveAbilityTargetData target in targetsData)
			{
				// The index counts every sorted position before the range and cover filters, so
				// thinning follows grid order, not accepted targets.
				positionIndex++;
				if (Def.DiscardEverySecondPosition && positionIndex % 2 != 0)
				{
					continue;
				}
				// Yields a frame when the faction's time slice runs out, then restarts the timer,
				// so long scans are spread over several updates.
				if (faction.TimeOff)
				{
					yield return faction.TimeYield();
					faction.TimeRestart();
				}
				if (target.PathLength > maxMoveAndActRange)
				{
					continue;
				}
				if (Def.PositionsWithCoverOnly && !HasCoversAround(tacticalActor, target.Position))
				{
					continue;
				}
				TacAITarget tacAITarget = new TacAITarget
				{
					Pos = target.Position,
					PathLength = target.PathLength,
					MoveAbility = moveAbility
				};
				AIScoredTarget scoredTarget = null;
				if (prevScoredTarget != null)
				{
					tacAITarget.MergeWith(prevScoredTarget.Target);
					scoredTarget = new AIScoredTarget
					{
						Target = tacAITarget,
						Score = prevScoredTarget.Score
					};
				}
				else
				{
					scoredTarget = new AIScoredTarget
					{
						Target = tacAITarget,
						Score = 1f
					};
				}
				targets.Add(scoredTarget);
			}
			if (Def.IncludeSelfActorPosition && (!Def.PositionsWithCoverOnly || HasCoversAround(tacticalActor, tacticalActor.Pos)))
			{
				TacAITarget selfTarget = new TacAITarget
				{
					Pos = tacticalActor.Pos,
					PathLength = 0f,
					MoveAbility = moveAbility
				};
				AIScoredTarget selfScoredTarget = null;
				if (prevScoredTarget != null)
				{
					selfTarget.MergeWith(prevScoredTarget.Target);
					selfScoredTarget = new AIScoredTarget
					{
						Target = selfTarget,
						Score = prevScoredTarget.Score
					};
				}
				else
				{
					selfScoredTarget = new AIScoredTarget
					{
						Target = selfTarget,
						Score = 1f
					};
				}
				targets.Add(selfScoredTarget);
			}
		}
	}

	private bool HasCoversAround(TacticalActor actor, Vector3 pos)
	{
		return actor.Map.GetCoversAround(pos, actor.TacticalPerception.Height, true).Count > 0;
	}

	/// <summary>
	/// Returns 1 minus the largest fraction of action points any equipment needs. The -1 seed means
	/// an actor with no equipment gets 2.
	/// </summary>
	private float GetMinNormalizedZoneRange(TacticalActor actor)
	{
		float maxApFraction = -1f;
		foreach (Equipment equipment in actor.Equipments.Equipments)
		{
			if (equipment.FractApToUse > maxApFraction)
			{
				maxApFraction = equipment.FractApToUse;
			}
		}
		return 1f - maxApFraction;
	}
}
