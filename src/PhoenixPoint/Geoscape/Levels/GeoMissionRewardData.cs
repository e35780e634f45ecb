/*
 * Serializable reward amounts for supplies, materials and tech plus two diplomacy values;
 * Resources builds a ResourcePack from the three amounts on first read and then reuses it.
 */
using System;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Geoscape.Levels
{
    [Serializable]
    public class GeoMissionRewardData
    {
        public int Supplies;
        public int Materials;
        public int Tech;

        public int FactionDiplomacyValue;
        public int LeaderDiplomacyValue;

        /// <summary>
        /// The cached pack is not serialized and is built only once, so later changes to Supplies,
        /// Materials or Tech do not change a pack that already exists.
        /// </summary>
        [NonSerialized]
        private ResourcePack _resources;
        public ResourcePack Resources => _resources ?? (_resources = new ResourcePack(
            new ResourceUnit(ResourceType.Supplies, Supplies),
            new ResourceUnit(ResourceType.Materials, Materials),
            new ResourceUnit(ResourceType.Tech, Tech)));
    }
}
