/*
 * Adds no fields; it gives InstaKillStatus its own asset-menu def type.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "InstaKillStatusDef", menuName = "Defs/Statuses/InstaKillStatus")]
	public class InstaKillStatusDef : TacStatusDef
	{
	}
}
