/*
 * Serializable pair of a tactical deploy zone and an integer actor index.
 */
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using System;
namespace PhoenixPoint.Tactical.Sequencer
{
	[Serializable]
	public struct DeployedActor
	{
		public TacticalDeployZone Deployment;

		public int ActorIndex;
	}
}
