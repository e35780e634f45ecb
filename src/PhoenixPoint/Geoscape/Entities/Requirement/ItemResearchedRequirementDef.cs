/*
 * Checks whether the item that sent the event is available to the faction, either as an unlocked
 * mutation or as a manufacturable item.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Eventus;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Requirement
{
	[CreateAssetMenu(fileName = "ItemResearchedRequirementDef", menuName = "Defs/Requrements/ItemResearchedRequirementDef")]
	public class ItemResearchedRequirementDef : SimpleRequirementDef
	{
		public override bool IsRequirementMet(BaseEventContext context)
		{
			// Fails when the context has no faction or the sender is not an ItemDef, so both are
			// needed.
			if (!(context is IFactionProvider))
			{
				return false;
			}
			GeoFaction faction = (context as IFactionProvider).GetFaction();
			ItemDef itemDef = context.Sender as ItemDef;
			if (itemDef == null)
			{
				return false;
			}
			// Mutations are checked first; being in either list is enough to pass.
			if (faction.UnlockedMutations.Contains(itemDef))
			{
				return true;
			}
			if (faction.Manufacture.ManufacturableItems.Contains(itemDef))
			{
				return true;
			}
			return false;
		}
	}
}
