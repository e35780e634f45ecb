/*
 * Has one deployed actor shoot another with the default shoot ability of its selected weapon, then
 * waits until the game is no longer busy. Both actors are resolved through the sequence context. A
 * missing actor, ability or valid target logs an error and ends the action early.
 */
using System;
using Base.Core;
using PhoenixPoint.Tactical.Entities.Abilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	public class ShootActorSeqAction : BaseDeployedActorSeqAction
	{
		public DeployedActor EnemyDeployment;

		public override IEnumerator<NextUpdate> Execute(SequenceContext context)
		{
			var actor = context.GetActor(Deployment);
			var enemy = context.GetActor(EnemyDeployment);

			if (!actor)
			{
				Debug.LogError(String.Format("Sequence {0}: Deployment zone or actor not found at: {1} - {2}"
					, name
					, Deployment.Deployment.name
					, Deployment.ActorIndex)
					, this);
				yield break;
			}

			if (!enemy)
			{
				Debug.LogError("Sequence " + name + ": Enemy deployment zone or actor not found at: "
					+ EnemyDeployment.Deployment.name + " - " + EnemyDeployment.ActorIndex
					, this);
				yield break;
			}

			var shootAbility = actor.GetDefaultShootAbility(actor.Equipments.SelectedWeapon);

			if (shootAbility == null)
			{
				Debug.LogError("Sequence " + name + ": Shoot ability is missing on " + actor.name, actor);
				yield break;
			}

			// The actor's navigation obstacle is switched off before the ability is checked. Its
			// earlier state is remembered so the failure paths below can restore it.
			bool obstacleWasEnabled = actor.TacticalNav.NavObstacle.GetEnabled();
			yield return actor.Timing.Call(actor.TacticalNav.NavObstacleEnable(false), null);

			// Waits for any map update in progress before the ability's enabled state is checked.
			while (context.Map.IsMapUpdateInProgress)
			{
				yield return NextUpdate.NextFrame;
			}

			if (!shootAbility.IsEnabled(null))
			{
				Debug.LogError(string.Format("Sequence {0}: Shoot ability disabled on {1}. Reason: {2}"
					, name, actor.name, shootAbility.GetDisabledState(null)), actor);
				yield return actor.Timing.Call(actor.TacticalNav.NavObstacleEnable(obstacleWasEnabled), null);
				yield break;
			}


			// Only a target whose Actor is the resolved enemy is accepted. If the enemy is not
			// among the ability's targets, no shot is taken.
			TacticalAbilityTarget target = shootAbility.GetTargets().FirstOrDefault(shoot => shoot.Actor == enemy);
			if (target == null)
			{
				Debug.LogError("Sequence " + name + ": Actor " + actor.name + " could not shoot at " + enemy.name + "."
					, actor);
				yield return actor.Timing.Call(actor.TacticalNav.NavObstacleEnable(obstacleWasEnabled), null);
				yield break;
			}

			shootAbility.Activate(target);
			while (context.IsGameBusy)
			{
				yield return NextUpdate.NextFrame;
			}
		}
	}
}
