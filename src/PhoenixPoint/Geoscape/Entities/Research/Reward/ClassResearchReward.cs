/*
 * Grants or withdraws a specialization on the faction, reading the same def for both calls, so
 * removal undoes what giving added.
 */
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class ClassResearchReward : ResearchReward
	{
		private SpecializationDef _specializationDef => ((ClassResearchRewardDef)base.BaseDef).SpecializationDef;

		public ClassResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			faction.AddSpecialization(_specializationDef);
		}

		public override void RemoveReward(GeoFaction faction)
		{
			faction.RemoveSpecialization(_specializationDef);
		}
	}
}
