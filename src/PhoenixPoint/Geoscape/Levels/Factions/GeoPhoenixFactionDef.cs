/*
 * Configures the Phoenix faction as a Unity asset: starting storage, scanner capacity, facilities
 * and skill points, per-faction diplomacy setup, the tags that unlock UI functions, capturable
 * actors, and alien harvesting and dismantling rates. PhoenixDiplomacySettings holds one faction's
 * starting and lock-out diplomacy states and maps tags to states through DiplomacyStateSettings.
 */
using System;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Geoscape.Levels.Factions
{
    [CreateAssetMenu(fileName = "GeoPhoenixFactionDef", menuName = "Defs/Levels/GeoFactions/PhoenixFaction")]
    [SerializeType(InheritCustomCreateFrom = typeof(GeoFactionDef))]
    public class GeoPhoenixFactionDef : GeoFactionDef
    {
        [Header("Phoenix Faction Diplomacy Settings")]
        public PhoenixDiplomacySettings[] FactionsDiplomacySettings;

        [Header("Phoenix Faction Data")]
        [FormerlySerializedAs("SatrtingSquad")]
        public ItemUnit[] StartingStorage;

        public int StartingScannerCapacity;

        [Tooltip("When new base is discovered it will pick randomly from one item. Works only for PhoenixBase")]
        public GeoRewardItem[] NewBaseReward;

        [Tooltip("Crate data for missions")]
        public TacCrateDataDef RandomCratesData;

        [Header("Unlocking UI tags")]
        public FactionFunctionalityTagDef TradingFunctionalityTag;

        public FactionFunctionalityTagDef RecruitFunctionalityTag;

        public FactionFunctionalityTagDef HavenAnalysisFunctionalityTag;

        public FactionFunctionalityTagDef MistVisibleFunctionalityTag;

        public FactionFunctionalityTagDef SDIVisibleFunctionalityTag;

        public FactionFunctionalityTagDef HarvestAliensForSupplies;

        public FactionFunctionalityTagDef HarvestAliensForMutagens;

        public FactionFunctionalityTagDef AlienContainmentFunctionalityTag;

        public PhoenixFacilityDef[] StartingFacilities;

        public TacticalActorDef[] CapturableActors;

        /// <summary>
        /// Field initializers such as this 10 are only defaults; values stored in the asset replace
        /// them when it is loaded.
        /// </summary>
        public int StartingSkillPoints = 10;

        [Tooltip("If <= 0, harvest will be instnat")]
        public float AlienHarvestTimeHours = 24f;

        [Header("Dismantling alien units")]
        public float DeploymentCostToSupplies = 1f;

        public float DeploymentCostToMutagens = 1f;
    }

    [Serializable]
    public class PhoenixDiplomacySettings
    {
        public GeoFactionDef FactionDef;

        [Tooltip("State at which phoenix will start with faction")]
        public PartyDiplomacyState StartingState;

        [Tooltip("State at wich phoenix will locked out of diplomatic progression permamently")]
        public PartyDiplomacyState LockedAtState;

        /// <summary>
        /// Pairs diplomacy state tags with diplomacy states, one DiplomacyStateSettings per pair;
        /// an empty array maps no tags.
        /// </summary>
        public PhoenixDiplomacySettings.DiplomacyStateSettings[] StateSettings;

        /// <summary>
        /// DiscoveredTag, ResearchedTag and HavensRevealedTag are kept apart from StateSettings and
        /// are not paired with a state here.
        /// </summary>
        public DiplomacyStateTagDef DiscoveredTag;

        public DiplomacyStateTagDef ResearchedTag;

        public DiplomacyStateTagDef HavensRevealedTag;

        [Serializable]
        public class DiplomacyStateSettings
        {
            public DiplomacyStateTagDef Tag;

            public PartyDiplomacyState State;
        }
    }
}
