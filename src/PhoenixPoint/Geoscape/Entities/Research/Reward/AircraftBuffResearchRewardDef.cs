/*
 * Holds the vehicle def and buff data that AircraftBuffResearchReward turns into a faction vehicle
 * modifier.
 */
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class AircraftBuffResearchRewardDef : ResearchRewardDef
	{
		public GeoVehicleDef VehicleDef;

		public GeoVehicleStatModifier.VehicleBuffData ModData;

		public override ResearchReward Instantiate()
		{
			return new AircraftBuffResearchReward(this);
		}
	}
}
