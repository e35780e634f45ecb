/*
 * Holds the saved state of one haven defense mission: the attacked site and zone, status,
 * objective, the deployment sizes of both sides, the attacking sites, timers and a random seed. It
 * is serialized embedded at version 2, and a post-read callback fills in the seed when loading
 * older data.
 */
using System;
using System.Collections.Generic;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities.Sites;

namespace PhoenixPoint.Geoscape.Entities
{
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Embedded = true, Version = 2)]
	public class GeoHavenDefenseMissionInstanceData
	{
		[SerializeCallback(Kind = SerializationCallback.PostRead)]
		private void PostRead(SerializedObjectData obj)
		{
			// Data saved before version 2 has no stored seed, so after reading, the seed is taken
			// from the mission site's own random seed.
			if (obj.SerializedVersion < 2)
			{
				this.MissionSeed = this.MissionSite.RandomSeed;
			}
		}

		public GeoSite MissionSite;

		public GeoscapeMissionStatus Status;

		public HavenDefenseObjectiveType ObjectiveType;

		public int AttackerDeployment;

		public int DefenderDeployment;

		public IList<GeoSite> AttackingSites;

		public float TacticalRewardThreatMod;

		public float DeploymentReinforcementPart;

		public int DeploymentTurns;

		public float WaitTimeLeft;

		public GeoHavenZoneDef AttackedZoneDef;

		public int MissionSeed;
	}
}
