/*
 * Carries one faction's state between a running geoscape and a save as plain public fields, with
 * no behaviour of its own. Whatever records it and whatever reads it back must agree on what each
 * field means. The SerializeType attribute sets how the game's serializer picks the class's
 * members.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Levels.Objectives;

namespace PhoenixPoint.Geoscape.Levels
{
    /// <summary>
    /// The saved state of one geoscape faction, recorded by GeoFaction.RecordInstanceData and read
    /// back when a saved game starts.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class GeoFactionInstanceData
    {
        public PPFactionDef FactionDef;

        public Wallet Wallet;

        public ItemStorage ItemStorage;

        public NextUpdate HealRosterNextUpdate;

        public NextUpdate GenerateRecruitsNextUpdate;

        public List<SiteAttackSchedule> PhoenixBaseTargets;

        public GeoHavenZone BuildingZone;

        public GameTagsList GameTags;

        public PhoenixPoint.Geoscape.Entities.Research.Research Research;

        public ItemManufacturing ManufactureQueue;

        public HashSet<ItemDef> UnlockedMutations;

        public FactionDiplomacy Diplomacy;

        public List<GeoFactionObjective> Objectives;

        /// <summary>
        /// Declared as object, so it can hold any extra per-faction state; a reader must cast it
        /// back to the type that was stored there.
        /// </summary>
        public object ExtendedInstanceData;

        public int NextFactionRequestCountdownDays;

        public int LastVehicleIndex;
    }
}
