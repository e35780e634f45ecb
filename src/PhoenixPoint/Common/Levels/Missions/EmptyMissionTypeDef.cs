/*
 * A mission type that adds nothing to TacMissionTypeDef and can be created as an asset from the
 * editor menu.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(fileName = "EmptyMissionTypeDef", menuName = "Defs/Levels/Missions/EmptyMissionTypeDef")]
	public class EmptyMissionTypeDef : TacMissionTypeDef
	{
	}
}
