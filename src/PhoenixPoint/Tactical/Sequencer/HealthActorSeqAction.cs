using Base.Core;
using PhoenixPoint.Tactical.Entities;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Changes health on <see cref="TacticalActor"/>.
	/// </summary>
	public class HealthActorSeqAction : BaseDeployedActorSeqAction
	{
		/// <summary>
		/// Value to either add or set on health.
		/// </summary>
		public float Heal = 2f;

		/// <summary>
		/// Should we add the amount specified on health?
		/// Otherwise we set the exact health value.
		/// </summary>
		public bool Add = true;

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
			// Add increases health by Heal; otherwise health is set to exactly Heal.
			if (Add)
			{
				deployedActor.Health.Add(Heal);
			}
			else
			{
				deployedActor.Health.Set(Heal, true);
			}
			// Lets health changes and any resulting animation settle before the next action.
			while (context.IsGameBusy)
			{
				yield return NextUpdate.NextFrame;
			}
		}
	}
}
