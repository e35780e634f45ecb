/*
 * Saved actor state: whether to reapply the stored position and rotation, plus source and timing
 * data, recorded and applied by ActorComponent.
 */
using System;
using Base.Core;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Entities
{
	[SerializeType(
		SerializeMembersByDefault = SerializeMembersType.SerializeOwn,
		Embedded = true
	)]
	public class ActorInstanceData : IInstanceData
	{
		public bool OverrideTransform;
		public Vector3 Pos;
		public Quaternion Rot;
		public object Source;

		public TimingInstanceData TimingData;

		public Type GetHolderComponentType()
		{
			return typeof(InstanceDataComponent);
		}

		public ActorInstanceData Clone()
		{
			ActorInstanceData clone = (ActorInstanceData)MemberwiseClone();
			clone.UnshareMembers();
			return clone;
		}

		/// <summary>
		/// Hook for derived data to copy reference members, which MemberwiseClone leaves shared
		/// with the original.
		/// </summary>
		protected virtual void UnshareMembers() {}
	}
}
