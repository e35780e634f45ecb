/*
 * Holds per-def settings for deploy zones: the reinforcement marker prefabs, the marker's offset
 * from its chosen position and its intended world scale.
 */
using Base.Entities;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
	[CreateAssetMenu(fileName = "TacticalDeployZoneDef", menuName = "Defs/Levels/Actor Deployment/TacticalDeployZoneDef")]
	public class TacticalDeployZoneDef : TacticalActorBaseDef
	{
		[Header("Reinforcement Zone visuals:")]
		public GameObject ReinforcementZoneBounds;

		public GameObject ReinforcementZoneArrows;

		public Vector3 VisualsOffset = new Vector3(0, 0, 0);
		
		public Vector3 VisualMarkScale = new Vector3(2, 1, 2);

		/// <summary>
		/// Returns null, so deploy zones carry no actor instance data of their own.
		/// </summary>
		public override ActorInstanceData CreateInstanceData()
		{
			return null;
		}
	}
}
