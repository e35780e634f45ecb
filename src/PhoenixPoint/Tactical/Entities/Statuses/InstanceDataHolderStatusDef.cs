/*
 * Adds no fields; it gives InstanceDataHolderStatus its own asset-menu def type.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "InstanceDataHolderStatusDef", menuName = "Defs/Statuses/InstanceDataHolderStatusDef")]
	public class InstanceDataHolderStatusDef : TacStatusDef
	{
	}
}
