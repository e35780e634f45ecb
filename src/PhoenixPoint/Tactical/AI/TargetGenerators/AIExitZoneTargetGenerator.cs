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
/// <summary>
/// Proposes a single move toward an exit zone: the nearest reachable spot inside a zone, or else a
/// partial step toward one.
/// </summary>
public class AIExitZoneTargetGenerator : AITargetGenerator
{
	public AIExitZoneTargetGeneratorDef Def => (AIExitZoneTargetGeneratorDef)BaseDef;

	public override IEnumerator<NextUpdate> FillTargets(AIFaction faction, IAIActor actor, object context, AITargetGenerator prevGen, IList<AIScoredTarget> prevGenTargets, IList<AIScoredTarget> targets)
	{
		TacticalActor tacticalActor = (TacticalActor)actor;
		TacAITarget tacAITarget = GetExitZoneMovementData(tacticalActor)?.OrderBy((TacAITarget x) => x.PathLength).FirstOrDefault();
		if (tacAITarget == null)
		{
			yield break;
		}
		if (prevGen != null)
		{
			foreach (AIScoredTarget prevGenTarget in prevGenTargets)
			{
				// Each earlier target gets its own copy, so merging one target into it does not
				// change the others.
				TacAITarget tacAITarget2 = TacAITarget.CreateShallowCopy(tacAITarget);
				tacAITarget2.MergeWith(prevGenTarget.Target);
				AIScoredTarget item = new AIScoredTarget
				{
					Target = tacAITarget2,
					Score = prevGenTarget.Score
				};
				targets.Add(item);
			}
			yield break;
		}
		AIScoredTarget item2 = new AIScoredTarget
		{
			Target = tacAITarget,
			Score = 1f
		};
		targets.Add(item2);
	}

	private IEnumerable<TacAITarget> GetExitZoneMovementData(TacticalActor actor)
	{
		// Below 1 action point no path is attempted, and the generator adds nothing.
		if ((float)actor.CharacterStats.ActionPoints < 1f)
		{
			return null;
		}
		// Zones are visited nearest first, so the fallback below is the partial step toward the
		// closest reachable zone.
		IOrderedEnumerable<TacticalExitZone> source = from x in actor.Map.GetActors<TacticalExitZone>()
			where x.CanEvacuateActor(actor)
			orderby (actor.Pos - x.Pos).sqrMagnitude
			select x;
		List<TacAITarget> list = new List<TacAITarget>();
		TacAITarget tacAITarget = null;
		foreach (TacticalExitZone exitZone in source)
		{
			// Keeps only the horizontal extents, so the destination radius is the zone's
			// horizontal half-diagonal.
			Vector3 a = ((Collider)exitZone.BoxCollider).bounds.extents - Vector3.Dot(((Collider)exitZone.BoxCollider).bounds.extents, Vector3.up) * Vector3.up;
			Vector3 pos = actor.Pos;
			Vector3 vector = actor.Map.SnapXYZ(exitZone.Pos, UnityLayers.FloorAllMask, 0.5f);
			float magnitude = a.magnitude;
			NavMeshPathRequest.PositionFilter positionsInRadiusFilter = (Vector3 x) => ((Collider)exitZone.BoxCollider).bounds.Contains(x);
			TacticalPathRequest aiPathRequest = actor.TacticalLevel.GetAiPathRequest(actor, actor.AIActor.MaxPathLength);
			aiPathRequest.Src = pos;
			aiPathRequest.Dst = vector;
			aiPathRequest.DestinationRadius = magnitude;
			aiPathRequest.PositionsInRadiusFilter = positionsInRadiusFilter;
			aiPathRequest.Calculate();
			if (aiPathRequest.Status != PathStatus.Complete)
			{
				continue;
			}
			// Cuts the path at the distance the actor's action points allow, then checks that this
			// cut point can be reached on its own.
			Vector3 vector2 = aiPathRequest.PointAtDistanceWithoutLink((float)actor.CharacterStats.ActionPoints);
			vector2 = actor.Map.SnapXYZ(vector2, UnityLayers.FloorAllMask, 0.5f);
			aiPathRequest.Clear();
			aiPathRequest.Dst = vector2;
			aiPathRequest.PositionsInRadiusFilter = null;
			aiPathRequest.Calculate();
			if (aiPathRequest.Status == PathStatus.Complete)
			{
				// Spots inside a zone win. Spots short of a zone are kept only as a single
				// fallback, and only when no zone can be reached in full.
				if (((Collider)exitZone.BoxCollider).bounds.Contains(vector2))
				{
					list.Add(new TacAITarget
					{
						Pos = vector2,
						PathLength = aiPathRequest.Length
					});
				}
				else if (tacAITarget == null)
				{
					tacAITarget = new TacAITarget
					{
						Pos = vector2,
						PathLength = aiPathRequest.Length
					};
				}
			}
		}
		if (list.Count == 0 && tacAITarget != null)
		{
			list.Add(tacAITarget);
		}
		return list;
	}
}
