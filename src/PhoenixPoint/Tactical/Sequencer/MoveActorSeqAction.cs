using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Makes deployed actor to move to a position using <see cref="MoveAbility"/>.
	/// </summary>
	public class MoveActorSeqAction : BaseDeployedActorSeqAction
	{
		/// <summary>
		/// Returns transform pointing to the destination, either
		/// child transform or parent transform if 
		/// <see cref="Destination"/> is not set.
		/// </summary>
		public Transform FinalDestination => Destination != null ? Destination : transform;

		/// <summary>
		/// Destination transform for the ability.
		/// </summary>
		[Tooltip("Optional: Set destination different from the current location.")]
		public Transform Destination;

		public override IEnumerator<NextUpdate> Execute(SequenceContext context)
		{
			var actor = context.GetActor(Deployment);
			if (!actor)
			{
				Debug.LogError(string.Format("Sequence {0}: Deployment zone or actor not found at: {1} - {2}"
					, name
					, Deployment.Deployment.name
					, Deployment.ActorIndex)
					, this);
				yield break;
			}

			var moveAbility = actor.GetAbility<MoveAbility>();

			if (moveAbility == null)
			{
				Debug.LogError("Sequence " + name + ": Move ability is missing on " + actor.name, actor);
				yield break;
			}

			// The actor's own nav obstacle is turned off so it does not block its own path; the
			// previous state is remembered.
			bool obstacleWasEnabled = actor.TacticalNav.NavObstacle.GetEnabled();
			yield return actor.Timing.Call(actor.TacticalNav.NavObstacleEnable(false), null);

			// Move targets are computed from the map, so they are read only after the obstacle
			// change has been applied.
			while (context.Map.IsMapUpdateInProgress)
			{
				yield return NextUpdate.NextFrame;
			}

			if (!moveAbility.IsEnabled(null))
			{
				Debug.LogError(string.Format("Sequence {0}: Move ability disabled on {1}. Reason: {2}"
					, name, actor.name, moveAbility.GetDisabledState(null)), actor);
				// Every early exit after disabling the obstacle restores it; after a successful
				// move it is left disabled.
				yield return actor.Timing.Call(actor.TacticalNav.NavObstacleEnable(obstacleWasEnabled), null);
				yield break;
			}

			var moveTargets = moveAbility.GetTargetsData(null);
			Vector3 destPos = DestinationSnappedPos();

			// Destination must match a reachable move target within 0.2 units, so it depends on
			// the snapped position.
			MoveAbilityTargetData target = moveTargets.FirstOrDefault(move => Utl.Equals(move.Position, destPos, 0.2f));
			if (target == null)
			{
				Debug.LogError(string.Format("Sequence {0}: Actor {1} could not move to location {2}-{3}."
					, name, actor.name, FinalDestination.name, destPos), FinalDestination);
				yield return actor.Timing.Call(actor.TacticalNav.NavObstacleEnable(obstacleWasEnabled), null);
				yield break;
			}

			moveAbility.Activate(target.ToTarget());

			while (context.IsGameBusy)
			{
				yield return NextUpdate.NextFrame;
			}
		}

		[ContextMenu("Create Destination Child")]
		public void CreateDestination()
		{
			// Keeps an existing destination rather than replacing it.
			if (Destination)
			{
				Debug.LogWarning("Destination already present: " + Destination.name
					+ ". New one is not created."
					, this);
				return;
			}

			Destination = new GameObject(this.name + "-Dest").transform;
			Destination.parent = this.transform;
			UnityUtil.ResetTransform(Destination);
		}

		/// <summary>
		/// Applies snapping to target XZ to match the main map grid.
		/// It also needs to go down to Y to match the actual map height.
		/// We simply cast a ray from above and see where it hits.
		/// </summary>
		private Vector3 DestinationSnappedPos()
		{
			// Starts 0.25 units above the snapped point and casts down; with no floor hit the
			// unsnapped height is kept.
			Vector3 target = TacticalMap.SnapXZToGrid(FinalDestination.position) + Vector3.up * 0.25f;
			if (Physics.Raycast(target, Vector3.down, out var hit,
					  Mathf.Infinity, (int)(UnityLayers.FloorAllMask)))
			{
				target = hit.point;
			}

			return target;
		}
	}
}
