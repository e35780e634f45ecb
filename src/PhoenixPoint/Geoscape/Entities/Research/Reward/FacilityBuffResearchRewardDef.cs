/*
 * Configures FacilityBuffResearchReward: the target facility, the amount and how the facility
 * component is modified.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class FacilityBuffResearchRewardDef : ResearchRewardDef
	{
		/// <summary>
		/// Null means the Increase goes to global production rather than to one facility.
		/// </summary>
		public PhoenixFacilityDef Facility;

		public float Increase;

		/// <summary>
		/// Read only when Facility is set.
		/// </summary>
		public GeoFactionFacilityBuff.FacilityComponentModificationType ModificationType;

		public override ResearchReward Instantiate()
		{
			return new FacilityBuffResearchReward(this);
		}
	}
}
