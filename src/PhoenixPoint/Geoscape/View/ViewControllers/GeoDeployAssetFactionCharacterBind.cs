/*
 * Plain data holder pairing a Phoenix faction and a character with an aircraft component set def
 * and a related item def.
 */
using Base.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class GeoDeployAssetFactionCharacterBind
	{
		public GeoPhoenixFaction Faction;

		public GeoCharacter Asset;

		public ComponentSetDef Aircraft;

		public ItemDef RelatedItemDef;
	}
}
