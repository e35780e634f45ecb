/*
 * Lets an event play only for a tactical actor context whose addon in one configured slot carries
 * at least one of the listed game tags. With no tags listed, any actor context passes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Eventus.Contexts;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
	[CreateAssetMenu(fileName = "ActorEquippedClassEventFilterDef", menuName = "Defs/Events/Actor Equipped Class Filter", order = 210)]
	[DontCreateDefaultDefInstance]
	public class TacActorEquippedEventFilterDef : BaseEventFilterDef
	{
		[FormerlySerializedAs("ClassTags")] public GameTagDef[] Tags;
		[Tooltip("Slot where to search for addon containing the specified class tag.")]
		public AddonSlotDef SearchSlot;

		public override bool ShouldPlayEvent(BaseEventContext context)
		{
			var castContext = context as TacActorEventContext;

			if (castContext == null)
			{
				return false;
			}

			var actor = castContext.Actor;

			// An empty Tags array skips the slot lookup, so SearchSlot only matters when tags are
			// set.
			if (Tags.Length != 0)
			{
				var slot = actor.AddonsManager.RootAddon.FindAddonSlot(SearchSlot);
				if (slot == null) return false;
				// Only the slot's direct addons are checked, and one matching tag on one addon is
				// enough.
				return slot.GetAllDirectAddons().Any(a => Tags.Any(t => a.GameTags.Contains(t)));

			}

			return true;
		}
	}
}
