using Base.Core;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Base abstract class for <see cref="ISequenceAction"/> requiring deployment
	/// to operate.
	/// </summary>
	public abstract class BaseDeployedActorSeqAction : MonoBehaviour, ISequenceAction
	{
		/// <summary>
		/// Deployed actor on which this action operates.
		/// </summary>
		public DeployedActor Deployment;

		/// <summary>
		/// Each call resolves Deployment through the context, so it finds only actors recorded as
		/// entering play from that zone.
		/// </summary>
		public abstract IEnumerator<NextUpdate> Execute(SequenceContext context);
	}
}
