/*
 * Carries an ActorInstanceData, stored with the status through SerializeMember; it adds no
 * behaviour.
 */
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class InstanceDataHolderStatus : TacStatus
	{
		[SerializeMember]
		public ActorInstanceData ActorInstanceData;
	}
}
