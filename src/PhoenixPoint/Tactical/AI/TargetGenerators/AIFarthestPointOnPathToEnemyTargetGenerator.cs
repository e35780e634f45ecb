/*
 * Targets, for each enemy, the farthest point the actor can reach along its path toward that enemy
 * within its maximum move range. The path ends within the combined radii of both actors plus the
 * def's extra radius, and only at points not beyond the enemy as seen from the actor. The stop
 * point is grid-snapped, skipped if the actor already stands there, and re-pathed to get its
 * length. FillTargets yields nothing when movement is disabled for reasons other than the actor
 * being disabled. It pairs each point with each previous target, or scores it 1 alone.
 */
using System.Collections.Generic;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Utils.Maths;
using Base.Utils.PropertyAttributes;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators;

[CreateAssetMenu(fileName = "FarthestPointOnPathToEnemy_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/FarthestPointOnPathToEnemy_AITargetGeneratorDef")]
public class AIFarthestPointOnPathToEnemyTargetGeneratorDef : AITargetGeneratorDef
{
	[EnumMask]
	public ActorType EnemyMask = ActorType.All;

	/// <summary>
	/// Extra distance added to the two actors' radii when deciding how close the path must end to
	/// the enemy.
	/// </summary>
	public float DestinationRadius;
}
public class AIFarthestPointOnPathToEnemyTargetGenerator : AITargetGenerator
{
	/// <summary>
	/// Unlike the movement-zone generator, a missing valid target still counts as disabled here.
	/// </summary>
	private readonly IgnoredAbilityDisabledStatesFilter _ignoredDisabledStatesFilter = new IgnoredAbilityDisabledStatesFilter(AbilityDisabledState.ActorIsDisabled);

	public AIFarthestPointOnPathToEnemyTargetGeneratorDef Def => (AIFarthestPointOnPathToEnemyTargetGeneratorDef)BaseDef;

	public override IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets)
	{
		TacticalActor tacticalActor = (TacticalActor)actor;
		if (!tacticalActor.GetAbility<MoveAbility>().IsEnabled(_ignoredDisabledStatesFilter))
		{
			yield break;
		}
		IEnumerable<TacAITarget> targetData = GetTargetData(tacticalActor);
		if (prevGen != null)
		{
			foreach (AIScoredTarget prevGenTarget in prevGenTargets)
			{
				foreach (TacAITarget pathTarget in targetData)
				{
					// GetTargetData is an iterator that builds new targets on each pass, so
					// merging here does not carry one previous target's data into the next.
					pathTarget.MergeWith(prevGenTarget.Target);
					AIScoredTarget scoredTarget = new AIScoredTarget
					{
						Target = pathTarget,
						Score = prevGenTarget.Score
					};
					targets.Add(scoredTarget);
				}
			}
			yield break;
		}
		foreach (TacAITarget pathTarget in targetData)
		{
			AIScoredTarget scoredTarget = new AIScoredTarget
			{
				Target = pathTarget,
				Score = 1f
			};
			targets.Add(scoredTarget);
		}
	}

	private IEnumerable<TacAITarget> GetTargetData(TacticalActor actor)
	{
		IEnumerable<TacticalActorBase> enemies = actor.TacticalFaction.AIBlackboard.GetEnemies(actor.AIActor.GetEnemyMask(Def.EnemyMask), true);
		foreach (TacticalActorBase enemy in enemies)
		{
			// Each radius is at least 0.5. Example: two actors with no nav radius and a
			// DestinationRadius of 1 give 0.5 + 0.5 + 1 = 2.
			float enemyRadius = Mathf.Max(0.5f, TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(0f, enemy));
			float actorRadius = Mathf.Max(0.5f, TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(0f, actor));
			float destinationRadius = enemyRadius + actorRadius + Def.DestinationRadius;
			Vector3 startPos = actor.Pos;
			Vector3 enemyPos = enemy.Pos;
			// Accepts an end point only if it is not past the enemy along the actor-to-enemy
			// direction. Example: actor at the origin, enemy at (10, 0, 0), point (11, 0, 0) gives
			// a dot product of -10 and is rejected.
			NavMeshPathRequest.PositionFilter positionsInRadiusFilter = delegate(Vector3 pos)
			{
				Vector3 lhs = enemy.Pos - actor.Pos;
				Vector3 rhs = enemy.Pos - pos;
				return !(Vector3.Dot(lhs, rhs) < 0f);
			};
			TacticalPathRequest aiPathRequest = actor.TacticalLevel.GetAiPathRequest(actor, actor.AIActor.MaxPathLength);
			aiPathRequest.Src = startPos;
			aiPathRequest.Dst = enemyPos;
			aiPathRequest.DestinationRadius = destinationRadius;
			aiPathRequest.PositionsInRadiusFilter = positionsInRadiusFilter;
			aiPathRequest.Calculate();
			// A path of one point or fewer goes nowhere, so that enemy is skipped.
			if (aiPathRequest.Status != PathStatus.Complete || aiPathRequest.Path.Count <= 1)
			{
				continue;
			}
			Vector3 stopPoint = aiPathRequest.PointAtDistanceWithoutLink(actor.MaxMoveRange);
			stopPoint = TacticalMap.SnapXZToGrid(stopPoint);
			// A stop point on the actor's own tile would not move it, so no target is made.
			if (!actor.IsOnPosition(stopPoint, 0f))
			{
				// A second request to the exact snapped point, with no radius or filter, gives the
				// true path length to store.
				aiPathRequest.Clear();
				aiPathRequest.Dst = stopPoint;
				aiPathRequest.DestinationRadius = 0f;
				aiPathRequest.PositionsInRadiusFilter = null;
				aiPathRequest.Calculate();
				if (aiPathRequest.Status == PathStatus.Complete)
				{
					yield return new TacAITarget
					{
						Pos = stopPoint,
						PathLength = aiPathRequest.Length
					};
				}
			}
		}
	}
}
