/*
 * Gives a faction a stat modifier for one vehicle def, built from its def's buff data.
 * RemoveReward leaves the faction unchanged.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class AircraftBuffResearchReward : ResearchReward
	{
		public override bool IsEffectReward => true;

		private AircraftBuffResearchRewardDef _aircraftBuffResearchReward => (AircraftBuffResearchRewardDef)base.BaseDef;

		public AircraftBuffResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			AircraftBuffResearchRewardDef aircraftBuffResearchReward = _aircraftBuffResearchReward;
			// Every call adds a new modifier object pairing the def's vehicle with its ModData.
			faction.FactionStatModifiers.AddVehicleStatModifier(new GeoVehicleStatModifier
			{
				VehicleDef = aircraftBuffResearchReward.VehicleDef,
				ModData = aircraftBuffResearchReward.ModData
			});
		}

		public override void RemoveReward(GeoFaction faction)
		{
		}
	}
}
