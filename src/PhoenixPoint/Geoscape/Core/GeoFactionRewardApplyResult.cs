/*
 * Filled in by GeoFactionReward.Apply as each effect is carried out, and read afterwards; it holds
 * no logic beyond HasRewards. Its lists mirror the reward's fields but hold resolved values:
 * diplomacy targets are never null, units are paired with where they went, and soldier damage and
 * tiredness are stored as actually applied.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// What a GeoFactionReward actually did when it was applied, for the screens that report it.
    /// </summary>
    public class GeoFactionRewardApplyResult
    {
        public struct UnitResult
        {
            /// <summary>
            /// Holds the rewarded unit. Container is null when the unit was not recruited, as
            /// happens for a faction other than Phoenix.
            /// </summary>
            public GeoTacUnit Unit;

            public IGeoCharacterContainer Container;
        }

        /// <summary>
        /// The site passed to Apply, which may be null.
        /// </summary>
        public GeoSite RelatedSite;

        public ResourcePack Resources = new ResourcePack();

        public ItemStorage Items = new ItemStorage();

        public List<GeoVehicle> Vehicles = new List<GeoVehicle>();

        public List<RewardResearchElement> Research = new List<RewardResearchElement>();

        public List<UnitResult> Units = new List<UnitResult>();

        public List<GeoTacUnit> CapturedAliens = new List<GeoTacUnit>();

        public List<RewardDiplomacyChange> Diplomacy = new List<RewardDiplomacyChange>();

        public List<GeoSite> RevealedSites = new List<GeoSite>();

        public List<GeoSite> DestroySites = new List<GeoSite>();

        public List<KeyValuePair<GeoHavenZone, int>> DamageZones = new List<KeyValuePair<GeoHavenZone, int>>();

        public List<KeyValuePair<GeoHaven, int>> ChangeHavenPopulation = new List<KeyValuePair<GeoHaven, int>>();

        public List<RewardMaxDiplomacyStateChange> ChangeMaxDiplomacyState = new List<RewardMaxDiplomacyStateChange>();

        public List<GeoFaction> FactionDiplomacyObjectiveChanged = new List<GeoFaction>();

        /// <summary>
        /// Aircraft entries hold the requested damage. Soldier entries hold what DamageSoldier and
        /// TireSoldier actually took, which may be less after clamping.
        /// </summary>
        public Dictionary<GeoVehicle, int> DamagedAircrafts = new Dictionary<GeoVehicle, int>();

        public Dictionary<GeoCharacter, int> DamagedSoldiers = new Dictionary<GeoCharacter, int>();

        public Dictionary<GeoCharacter, int> TiredSoldiers = new Dictionary<GeoCharacter, int>();

        /// <summary>
        /// Requested amounts for every human soldier, not per-soldier results. HasRewards counts
        /// these only when positive, whereas skill points and SDI count whenever they are nonzero.
        /// </summary>
        public int AllSoldiersDamage;

        public int AllSoldiersTiredness;

        public List<GeoSite> SpawnedHavenDefensesAt = new List<GeoSite>();

        public int FactionSkillPoints;

        public int SDIChange;

        public GeoPhoenixBase NewPhoenixBase;

        public GeoCustomMission StartMission;

        public bool HasRewards()
        {
            // True as soon as any single effect was recorded, so an applied reward whose lists are
            // all empty and whose numbers are all zero reports nothing.
            return Resources.Any() || !Items.IsEmpty || Vehicles.Count > 0 || Research.Count > 0 || Units.Count > 0
                || CapturedAliens.Count > 0 || Diplomacy.Count > 0 || RevealedSites.Count > 0 || DestroySites.Count > 0
                || DamageZones.Count > 0 || ChangeHavenPopulation.Count > 0 || ChangeMaxDiplomacyState.Count > 0
                || FactionDiplomacyObjectiveChanged.Count > 0 || DamagedAircrafts.Count > 0 || DamagedSoldiers.Count > 0
                || TiredSoldiers.Count > 0 || AllSoldiersDamage > 0 || AllSoldiersTiredness > 0
                || SpawnedHavenDefensesAt.Count > 0 || FactionSkillPoints != 0 || SDIChange != 0
                || NewPhoenixBase != null || StartMission != null;
        }
    }
}
