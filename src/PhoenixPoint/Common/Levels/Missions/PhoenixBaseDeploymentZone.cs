/*
 * Groups the deployment tags of one Phoenix base zone with the unit ids tied to that zone.
 */
using System;
using System.Collections.Generic;
using Base.Serialization.General;
using Newtonsoft.Json;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;

namespace PhoenixPoint.Common.Levels.Missions
{
	[Serializable]
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class PhoenixBaseDeploymentZone
	{
		public List<ActorDeploymentTagDef> DeploymentTags;

		public List<GeoTacUnitId> UnitIds;
	}
}
