/*
 * Carries a geoscape site's saved state as plain public fields with no logic of their own, so
 * whatever fills them decides their values. It adds site-specific fields to the shared actor
 * instance data it extends.
 */
using System.Collections.Generic;
using Base.Entities;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// The saved state of a geoscape site, recorded and read back by GeoSite; the initial world
    /// setup also builds one for each site it spawns.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class GeoSiteInstaceData : ActorInstanceData
    {
        public GeoMission ActiveMission;

        public GeoFactionDef DiplomaticObjectiveFaction;

        public GeoFactionDef OwnerFactionDef;

        public GeoSiteType SiteType;

        public GeoSiteState State;

        public LocalizedTextBind Name;

        public LocalizedTextBind Motto;

        public int RandomSeed;

        public MapPlotInstanceData MapPlotInstanceData;

        /// <summary>
        /// Addons are kept as a list of their defs.
        /// </summary>
        public List<GeoSiteAddonDef> Addons;

        public ItemStorage ItemStorage;

        public List<GeoTacUnit> TacUnits;

        public List<GeoSiteFactionData> FactionsData;

        public string EncounterID;

        public List<string> SiteTags;

        public bool CanBeRevealed;

        /// <summary>
        /// The alien base, haven and Phoenix base site kinds each get their own field here, typed
        /// by that kind's nested InstanceData.
        /// </summary>
        public GeoAlienBase.InstanceData AlienBaseData;

        public GeoHaven.InstanceData HavenData;

        public GeoPhoenixBase.InstanceData PhoenixBaseData;
    }
}
