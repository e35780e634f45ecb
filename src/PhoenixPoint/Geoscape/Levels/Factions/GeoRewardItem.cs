using System;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape.Levels.Factions
{
    /// <summary>
    /// One reward that can be given as a whole, such as for a newly found Phoenix base: resources
    /// and items.
    /// </summary>
    [Serializable]
    public class GeoRewardItem
    {
        public ResourcePack Resources = new ResourcePack();

        public ItemUnit[] Items = new ItemUnit[0];

        public GeoFactionReward GenerateReward(GeoFaction faction)
        {
            GeoFactionReward reward = new GeoFactionReward();
            reward.Resources.AddRange(Resources);
            reward.Items.AddItems(Items.Select(item => new GeoItem(item)));
            return reward;
        }
    }
}
