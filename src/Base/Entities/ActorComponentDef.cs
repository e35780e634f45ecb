/*
 * Asset definition an actor reads to add its listed abilities at initialization and to create
 * fresh save data.
 */
using Base.Defs;
using Base.Entities.Abilities;
using UnityEngine;

namespace Base.Entities
{
	[CreateAssetMenu(fileName = "ActorComponentDef", menuName = "Defs/Entities/ActorComponent")]
	public class ActorComponentDef : ObjectDef
	{
		public AbilityDef[] Abilities;

		public virtual ActorInstanceData CreateInstanceData()
		{
			return new ActorInstanceData();
		}
	}
}
