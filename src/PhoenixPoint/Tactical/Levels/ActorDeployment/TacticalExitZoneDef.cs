/*
 * Def for exit zone actors: the participant the zone belongs to, plus the bounds, icon and edge
 * marker prefabs and a shared local offset that TacticalExitZone uses when it builds its visuals.
 */
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using Base.Levels;
using Base.Entities;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
	[CreateAssetMenu(fileName = "TacticalExitZoneDef", menuName = "Defs/Levels/Actor Deployment/TacticalExitZoneDef")]
	public class TacticalExitZoneDef : TacticalActorBaseDef
	{
		/// <summary>
		/// Creates no instance data for this actor kind.
		/// </summary>
		public override ActorInstanceData CreateInstanceData()
		{
			return null;
		}

		[Header("Exit Zone type:")]
		public TacMissionParticipant MissionParticipant;

		[Header("Visuals:")]
		public GameObject ExitZoneBounds;

		public GameObject ExitZoneIcon;

		public GameObject ExitZoneMarkers;

		public Vector3 VisualsOffset;
	}
}
