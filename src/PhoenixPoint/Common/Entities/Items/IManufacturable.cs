/*
 * Manufacturing contract against a GeoFaction: check whether it can be made, apply manufacture,
 * and cost it in points, alongside a resource price, related item, icons and instant flag.
 */
using System.Runtime.CompilerServices;
using UnityEngine;


namespace PhoenixPoint.Common.Entities.Items
{
	[Base.Serialization.General.SerializeType]
	public interface IManufacturable
	{
		ItemManufacturing.ManufactureFailureReason CanManufacture(Geoscape.Levels.GeoFaction faction);

		void OnManufacture(Geoscape.Levels.GeoFaction faction);

		float GetCostInManufacturePoints(Geoscape.Levels.GeoFaction faction);

		Core.ResourcePack ManufacturePrice { get; }

		ItemDef RelatedItemDef { get; }

		Sprite SmallIcon { get; }

		Sprite DetailedImage { get; }

		bool IsInstant { get; }
	}
}
