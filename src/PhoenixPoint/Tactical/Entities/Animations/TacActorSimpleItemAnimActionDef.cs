/*
 * Chooses an actor animation for an item. Match accepts an Item whose ItemDef is in Items. A null
 * context matches only an entry with an empty Items list.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(menuName = "Defs/Animations/Actor Simple Item Anim Action", fileName = "ActorSimpleSimpleItemAnimActionDef")]
	public class TacActorSimpleItemAnimActionDef : TacActorAnimActionBaseDef
	{
		public ItemDef[] Items;

		public ClipSequence Clips;

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (Items.Any((ItemDef item) => item == null))
			{
				Debug.LogError("AnimAction " + base.name + " has missing item.", this);
			}
		}

		public override bool Match(object context)
		{
			if (context == null)
			{
				return Items.Length == 0;
			}
			Item item = context as Item;
			if (item != null)
			{
				// Any context that isn't an Item falls through to false.
				return Array.IndexOf(Items, item.ItemDef) != -1;
			}
			return false;
		}
	}
}
