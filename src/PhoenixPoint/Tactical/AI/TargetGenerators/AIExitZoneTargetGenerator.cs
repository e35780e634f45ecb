/*
 * Aims the actor at an exit zone it can evacuate through. Zones are tried nearest first, and for
 * each one a path is planned into the zone's box. The point the actor reaches along that path
 * within its action points is snapped to the floor, and the path to it is planned again for its
 * length. Stop points inside a box become exit targets. Failing any, the stop point of the first
 * zone with a complete path is the fallback. FillTargets keeps only the shortest candidate and
 * copies it for each previous target.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators;

[DefTarget(typeof(AIExitZoneTargetGenerator))]
[CreateAssetMenu(fileName = "ExitZone_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/ExitZone_AITargetGeneratorDef")]
public class AIExitZoneTargetGeneratorDef : AITargetGeneratorDef
{
}
public class AIExitZoneTargetGenerator : AITargetGenerator
{
	public AIExitZoneTargetGeneratorDef Def => (AIExitZoneTargetGeneratorDef)BaseDef;

	public override IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets)
	{
		TacticalActor tacticalActor = (TacticalActor)actor;
		// Takes the candidate with the shortest path; a null list (under one action point) or an
		// empty one produces no targets.
		TacAITarget tacAITarget = GetExitZoneMovementData(tacticalActor)?.OrderBy((TacAITarget x) => x.PathLength).FirstOrDefault();
		if (tacAITarget == null)
		{
			yield break;
		}
		if (prevGen != null)
		{
			foreach (AIScoredTarget prevGenTarget in prevGenTargets)
			{
				// A shallow copy per previous target keeps each merge from writing into one shared
				// target.
				TacAITarget mergedTarget = TacAITarget.CreateShallowCopy(tacAITarget);
				mergedTarget.MergeWith(prevGenTarget.Target);
				AIScoredTarget scoredTarget = new AIScoredTarget
				{
					Target = mergedTarget,
					Score = prevGenTarget.Score
				};
				targets.Add(scoredTarget);
			}
			yield break;
		}
		AIScoredTarget ownScoredTarget = new AIScoredTarget
		{
			Target = tacAITarget,
			Score = 1f
		};
		targets.Add(ownScoredTarget);
	}

	private IEnumerable<TacAITarget> GetExitZoneMovementData(TacticalActor actor)
	{
		if ((float)actor.CharacterStats.ActionPoints < 1f)
		{
			return null;
		}
		// Squared distance is enough for ordering, and the order makes the fallback come from the
		// nearest zone with a complete path.
		IOrderedEnumerable<TacticalExitZone> exitZones = from x in actor.Map.GetActors<TacticalExitZone>()
			where x.CanEvacuateActor(actor)
			orderby (actor.Pos - x.Pos).sqrMagnitude
			select x;
		List<TacAITarget> exitTargets = new List<TacAITarget>();
		TacAITarget fallbackTarget = null;
		foreach (TacticalExitZone exitZone in exitZones)
		{
			// Removes the vertical part of the box extents so the radius is the horizontal
			// half-diagonal. Example: extents (2, 1, 3) become (2, 0, 3), a radius of about 3.6.
			Vector3 horizontalExtents = ((Collider)exitZone.BoxCollider).bounds.extents - Vector3.Dot(((Collider)exitZone.BoxCollider).bounds.extents, Vector3.up) * Vector3.up;
			Vector3 startPos = actor.Pos;
			Vector3 zonePos = actor.Map.SnapXYZ(exitZone.Pos, UnityLayers.FloorAllMask, 0.5f);
			float zoneRadius = horizontalExtents.magnitude;
			// Path ends within the destination radius are accepted only if they lie inside the
			// zone's box.
			NavMeshPathRequest.PositionFilter positionsInRadiusFilter = (Vector3 x) => ((Collider)exitZone.BoxCollider).bounds.Contains(x);
			TacticalPathRequest aiPathRequest = actor.TacticalLevel.GetAiPathRequest(actor, actor.AIActor.MaxPathLength);
			aiPathRequest.Src = startPos;
			aiPathRequest.Dst = zonePos;
			aiPathRequest.DestinationRadius = zoneRadius;
			aiPathRequest.PositionsInRadiusFilter = positionsInRadiusFilter;
			aiPathRequest.Calculate();
			if (aiPathRequest.Status != PathStatus.Complete)
			{
				continue;
			}
			// Uses the action point count as the distance walked along the path to find where the
			// actor stops.
			Vector3 stopPoint = aiPathRequest.PointAtDistanceWithoutLink((float)actor.CharacterStats.ActionPoints);
			stopPoint = actor.Map.SnapXYZ(stopPoint, UnityLayers.FloorAllMask, 0.5f);
			// The path is planned again to the snapped stop point, without the box filter, so the
			// stored length matches that exact point.
			aiPathRequest.Clear();
			aiPathRequest.Dst = stopPoint;
			aiPathRequest.PositionsInRadiusFilter = null;
			aiPathRequest.Calculate();
			if (aiPathRequest.Status == PathStatus.Complete)
			{
				if (((Collider)exitZone.BoxCollider).bounds.Contains(stopPoint))
				{
					exitTargets.Add(new TacAITarget
					{
						Pos = stopPoint,
						PathLength = aiPathRequest.Length
					});
				}
				else if (fallbackTarget == null)
				{
					fallbackTarget = new TacAITarget
					{
						Pos = stopPoint,
						PathLength = aiPathRequest.Length
					};
				}
			}
		}
		if (exitTargets.Count == 0 && fallbackTarget != null)
		{
			exitTargets.Add(fallbackTarget);
		}
		return exitTargets;
	}
}
