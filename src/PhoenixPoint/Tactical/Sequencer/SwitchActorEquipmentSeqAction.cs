/*
 * Selects one entry of a deployed actor's equipment list by index, then waits until the game is no
 * longer busy.
 */
using System.Collections.Generic;
using Base.Core;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Changes current equipment on the actor.
	/// </summary>
	public class SwitchActorEquipmentSeqAction : BaseDeployedActorSeqAction
	{
		/// <summary>
		/// Index of the equipment to switch to.
		/// </summary>
		public int Index;

		public override IEnumerator<NextUpdate> Execute(SequenceContext context)
		{
			TacticalActor deployedActor = context.GetActor(Deployment);
			if (!deployedActor)
			{
				Debug.LogError(string.Format("Sequence {0}: Deployment zone or actor not found at: {1} - {2}"
					, name
					, Deployment.Deployment.name
					, Deployment.ActorIndex)
					, this);
				yield break;
			}

			var equipments = deployedActor.Equipments.Equipments;
			// Index is zero-based into the actor's equipment list. For an actor with three items,
			// 0 to 2 are valid; 3 logs an error and stops without changing the selection.
			if (Index < 0 || Index >= equipments.Count)
			{
				Debug.LogError(string.Format("Sequence {0}: Incorrect equipment index {1}. Equipments available: {2}"
					, name, Index, equipments.Count), deployedActor);
				yield break;
			}

			deployedActor.Equipments.SetSelectedEquipment(equipments[Index]);

			while (context.IsGameBusy)
			{
				yield return NextUpdate.NextFrame;
			}
		}
	}
}
