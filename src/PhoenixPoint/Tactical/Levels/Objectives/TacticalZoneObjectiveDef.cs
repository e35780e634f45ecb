/*
 * Asset type for zone objectives, with no fields beyond TacticalObjectiveDef.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Objectives
{
	[CreateAssetMenu(fileName = "TacticalZoneObjectiveDef", menuName = "Defs/Levels/Objectives/TacticalZoneObjectiveDef")]
	public class TacticalZoneObjectiveDef : TacticalObjectiveDef
	{
	}
}
