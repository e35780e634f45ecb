/*
 * Configures repair slot counts, base heal amounts for aircraft and ground vehicles, and the
 * per-worker bonus. InstanciateComponent builds the runtime component from it.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
	[SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef), Embedded = true)]
	[CreateAssetMenu(fileName = "VehicleSlotFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/VehicleSlotFacilityComponentDef")]
	public class VehicleSlotFacilityComponentDef : GeoFacilityComponentDef
	{
		public int GroundVehicleSlots;

		public int AircraftSlots;

		public int AircraftHealAmount;

		public int VehicleHealAmount;

		[Header("Per worker modifications")]
		public int WorkerHealtModAdditive;

		public override bool IsProductionComponent => true;

		public override GeoFacilityComponent InstanciateComponent()
		{
			return new VehicleSlotFacilityComponent(this);
		}
	}
}
