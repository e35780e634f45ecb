/*
 * Asset definition giving a ground vehicle's capacity, speed, hit points and armor; it can be
 * created from the editor's Defs menu and is serialized with BaseDef's custom creation.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	[CreateAssetMenu(fileName = "GroundVehicleGeoDataDef ", menuName = "Defs/Entities/GroundVehicleGeoDataDef ")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class GroundVehicleGeoDataDef : BaseDef
	{
		public float Capacity;

		public float Speed;

		public float HitPoints;

		public float Armor;
	}
}
