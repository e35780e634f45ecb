/*
 * Unlocks items for a faction based on their tags. Items tagged manufacturable are added to the
 * faction's manufacturing list. Items with the Anu mutation tag are added to its unlocked
 * mutations. RemoveReward runs the same tag checks and takes them out again. Items with neither
 * tag are ignored.
 */
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class ManufactureResearchReward : ResearchReward
	{
		private ManufactureResearchRewardDef _rewardDef => (ManufactureResearchRewardDef)base.Def;

		public ManufactureResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			// The shared tag defs come from the SharedData game component, which the tag checks
			// below need.
			SharedData sharedData = GameUtl.GameComponent<SharedData>();
			ManufactureResearchRewardDef rewardDef = _rewardDef;
			foreach (ItemDef i in rewardDef.Items)
			{
				if (i.Tags.Contains(sharedData.SharedGameTags.ManufacturableTag))
				{
					faction.Manufacture.AddAvailableItem(i);
				}
				// This check is independent of the manufacturable one, so an item carrying both
				// tags is unlocked in both places.
				if (i.Tags.Contains(sharedData.SharedGameTags.AnuMutationTag))
				{
					faction.UnlockedMutations.Add(i);
				}
			}
		}

		public override void RemoveReward(GeoFaction faction)
		{
			SharedData sharedData = GameUtl.GameComponent<SharedData>();
			ManufactureResearchRewardDef rewardDef = _rewardDef;
			foreach (ItemDef i in rewardDef.Items)
			{
				if (i.Tags.Contains(sharedData.SharedGameTags.ManufacturableTag))
				{
					faction.Manufacture.RemoveAvailableItem(i);
				}
				if (i.Tags.Contains(sharedData.SharedGameTags.AnuMutationTag))
				{
					faction.UnlockedMutations.Remove(i);
				}
			}
		}
	}
}
