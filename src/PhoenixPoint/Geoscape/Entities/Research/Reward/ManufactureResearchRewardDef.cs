/*
 * Lists the item defs that ManufactureResearchReward sorts by tag into manufacturing or mutation
 * unlocks.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class ManufactureResearchRewardDef : ResearchRewardDef
	{
		public ItemDef[] Items;

		public override ResearchReward Instantiate()
		{
			return new ManufactureResearchReward(this);
		}
	}
}
