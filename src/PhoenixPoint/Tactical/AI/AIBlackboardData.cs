/*
 * Holds AI state as an embedded serialized object: a set of actors flagged as high-priority
 * targets and an aggro value kept per actor.
 */
using System.Collections.Generic;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

namespace PhoenixPoint.Tactical.AI
{
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Embedded = true)]
	public class AIBlackboardData
	{
		public HashSet<TacticalActorBase> HighPriorityTargets;
		public Dictionary<TacticalActorBase, float> AggrosByActor;
	}
}
