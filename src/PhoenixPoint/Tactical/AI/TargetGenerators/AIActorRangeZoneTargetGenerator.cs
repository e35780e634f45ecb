/*
 * Produces AI targets at reachable floor positions in a ring around each enemy, or around allies
 * when configured. GetMovementDataInRange is a lazy iterator that gathers the actors, samples map
 * positions between MinRange and the nav-radius-extended MaxRange around each one, and drops
 * points with no floor below them, points already taken (compared ignoring height), points the
 * actor cannot stand on and points the move ability gives no data for. FillTargets pairs every
 * surviving position with every previous target, merging that target in and taking its score, or
 * scores each position 1 when there is no previous generator.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils.Maths;
using Base.Utils.PropertyAttributes;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators;

[DefTarget(typeof(AIActorRangeZoneTargetGenerator))]
[CreateAssetMenu(fileName = "ActorRangeZone_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/ActorRangeZone_AITargetGeneratorDef")]
public class AIActorRangeZoneTargetGeneratorDef : AITargetGeneratorDef
{
	/// <summary>
	/// Switches the reference actors from blackboard enemies matching EnemyMask to the faction's
	/// living friendly actors.
	/// </summary>
	public bool UseForAllies;

	/// <summary>
	/// Only read when UseForAllies is set.
	/// </summary>
	public bool IncludeSelfInAllies;

	[EnumMask]
	public ActorType EnemyMask = ActorType.All;

	[Tooltip("Not zero because we don't wont to include the position of the actor by default")]
	public float MinRange = 0.01f;

	/// <summary>
	/// Outer radius of the sampled ring, widened per reference actor by its nav agent radius.
	/// </summary>
	public float MaxRange = 1.7f;
}
public class AIActorRangeZoneTargetGenerator : AITargetGenerator
{
	public AIActorRangeZoneTargetGeneratorDef Def => (AIActorRangeZoneTargetGeneratorDef)BaseDef;

	public override IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets)
	{
		TacticalActor tacticalActor = (TacticalActor)actor;
		MoveAbility moveAbility = tacticalActor.GetAbility<MoveAbility>();
		IEnumerable<MoveAbilityTargetData> movementDataInRange = GetMovementDataInRange(tacticalActor, moveAbility, Def.MinRange, Def.MaxRange);
		// Because the range data is an iterator, each previous target re-runs the whole position
		// search, raycasts and path queries included.
		if (prevGen != null)
		{
			foreach (AIScoredTarget prevGenTarget in prevGenTargets)
			{
				foreach (MoveAbilityTargetData moveData in movementDataInRange)
				{
					TacAITarget tacAITarget = new TacAITarget
					{
						Pos = moveData.Position,
						PathLength = moveData.PathLength
					};
					tacAITarget.MergeWith(prevGenTarget.Target);
					AIScoredTarget scoredTarget = new AIScoredTarget
					{
						Target = tacAITarget,
						Score = prevGenTarget.Score
					};
					targets.Add(scoredTarget);
				}
			}
			yield break;
		}
		foreach (MoveAbilityTargetData moveData in movementDataInRange)
		{
			TacAITarget tacAITarget = new TacAITarget
			{
				Pos = moveData.Position,
				PathLength = moveData.PathLength
			};
			AIScoredTarget scoredTarget = new AIScoredTarget
			{
				Target = tacAITarget,
				Score = 1f
			};
			targets.Add(scoredTarget);
		}
	}

	private IEnumerable<MoveAbilityTargetData> GetMovementDataInRange(TacticalActor actor, MoveAbility moveAbility, float minRange, float maxRange)
	{
		// Shared across all reference actors, so a point near two of them is produced only once.
		HashSet<Vector3> visitedPositions = new HashSet<Vector3>();
		IEnumerable<TacticalActorBase> enemies;
		if (Def.UseForAllies)
		{
			TacticalActor scenarioActor = (Def.IncludeSelfInAllies ? null : actor);
			enemies = actor.TacticalFaction.GetAllAliveFriendlyActors<TacticalActor>(scenarioActor);
		}
		else
		{
			enemies = actor.TacticalFaction.AIBlackboard.GetEnemies(actor.AIActor.GetEnemyMask(Def.EnemyMask), true);
		}
		TacticalPathRequest pathRequest = actor.TacticalLevel.GetAiPathRequest(actor, actor.AIActor.MaxPathLength);
		foreach (TacticalActorBase enemy in enemies)
		{
			// Widens the ring by the reference actor's nav agent radius, so large actors are not
			// ringed from their centre alone.
			float range = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(maxRange, enemy);
			foreach (Vector3 positionsInRange in TacticalMap.GetPositionsInRange(enemy.Pos, minRange, range))
			{
				// Casts down from one unit above the sampled point to find the floor under it.
				// Points with no floor hit are skipped.
				CastResult castResult = enemy.Map.CastFirstFloorAt(positionsInRange + Vector3.up, UnityLayers.FloorAllMask, null);
				if (!castResult.IsValid)
				{
					continue;
				}
				Vector3 point = castResult.Point;
				if (visitedPositions.Contains(point, Vector3EqualityComparer.IgnoreY))
				{
					continue;
				}
				if (!actor.TacticalPerception.CanStandAt(point, default(NavAreas?)))
				{
					continue;
				}
				// A point is marked visited only after the move ability returns data for it, so a
				// rejected point can be checked again for another reference actor.
				MoveAbilityTargetData targetDataFor = moveAbility.GetTargetDataFor(point, false, pathRequest);
				if (targetDataFor != null)
				{
					visitedPositions.Add(point);
					yield return targetDataFor;
				}
			}
		}
	}
}
