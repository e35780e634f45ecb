/*
 * Runs a haven on the geoscape as a component that sits beside a GeoSite and its range, scan and
 * population-range components. It tracks the haven's population, leader, recruit, zones, trade
 * stock, alert level and attack immunity. Population and zone changes go through HavenZonesStats,
 * whose update event refreshes site production, the mist repeller, alien-base vision and both
 * ranges. UpdatePerDay drives the daily cycle: starvation and draining, zone construction, alert
 * cooldown, immunity decay and restocking. A separate daily timer drifts the leader's diplomacy.
 * Saved state moves through InstanceData: ProcessInstanceData stores it, and OnActorEnteredPlay
 * rewires zones, events and the timer from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Localization;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    [DisallowMultipleComponent]
    public class GeoHaven : DefineableBehavior, IActorLifecycleListener, ILocalizationParamHandler, IInterpolatableObject
    {
        /// <summary>
        /// The level moves one step at a time. IncreaseAlertness raises it and DecreaseAlertness
        /// lowers it when AlertCooldownDaysLeft reaches zero in UpdatePerDay.
        /// </summary>
        public enum HavenAlertLevel
        {
            Normal,
            Alert,
            HighAlert
        }

        /// <summary>
        /// Pairs another haven with its distance from this one; CoveredByHavens compares that
        /// distance with the other haven's own range.
        /// </summary>
        public class HavenRangeEntry
        {
            public GeoHaven Haven;

            public EarthUnits Distance;
        }

        /// <summary>
        /// Serialized snapshot of the haven's runtime state, filled by RecordInstanceData and
        /// consumed by ProcessInstanceData and then OnActorEnteredPlay.
        /// </summary>
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Version = 2)]
        public class InstanceData
        {
            /// <summary>
            /// Next due time of the leader diplomacy timer, or NextUpdate.Never when no timer was
            /// running at save time; no timer is restarted on load in that case.
            /// </summary>
            public NextUpdate NextleaderDiplomacyUpdate;

            public int Population;

            public GeoHavenLeader Leader;

            public GeoCharacter Recruit;

            public bool RecruitChecked;

            public List<GeoHavenZone> Zones;

            /// <summary>
            /// Current mist repeller range; zero means no repeller is rebuilt on load.
            /// </summary>
            public EarthUnits MistRepellerRange;

            public ResourcePack OfferedResources;

            public HavenAlertLevel AlertLevel;

            /// <summary>
            /// Days left before the alert level drops; restored into AlertCooldownDaysLeft.
            /// </summary>
            public int AlertLevelCooldown;

            public int AlienAttackImmunityCounter;

            public MissionTagDef EnvironmentTag;
        }

        /// <summary>
        /// UpdateLeaderDiplomacy runs on this one-day period and reschedules itself with the same
        /// interval each time it returns.
        /// </summary>
        private static readonly TimeUnit LeaderDiplomacyUpdateInterval = TimeUnit.FromDays(1f);

        /// <summary>
        /// Zone order is kept on purpose: BuildZone inserts an upgraded zone at the index of the
        /// zone it replaces.
        /// </summary>
        private List<GeoHavenZone> _zones = new List<GeoHavenZone>();

        /// <summary>
        /// Cached price of the current recruit before faction and difficulty multipliers. It is
        /// rebuilt by CalculateBaseRecruitCost on spawn and on entering play, and is not part of
        /// InstanceData.
        /// </summary>
        private ResourcePack _baseRecruitCost;

        /// <summary>
        /// Backing field for Population. Site_StateChanged writes it directly to zero so that the
        /// setter's site destruction and stat refresh are skipped.
        /// </summary>
        private int _population;

        /// <summary>
        /// Cleared by SpawnNewRecruit and carried through saves; nothing else in this class reads
        /// it.
        /// </summary>
        public bool RecruitChecked;

        /// <summary>
        /// Handle of the running leader diplomacy timer; it is stopped and replaced when a leader
        /// is spawned, killed or the actor leaves play.
        /// </summary>
        private IUpdateable _leaderDiplomacyUpdateable;

        /// <summary>
        /// Counts days down in UpdatePerDay only while AlertLevel is not Normal.
        /// </summary>
        public int AlertCooldownDaysLeft;

        /// <summary>
        /// Saved data held between ProcessInstanceData and OnActorEnteredPlay, where it restores
        /// the diplomacy timer and the mist repeller.
        /// </summary>
        private InstanceData _instanceData;

        public List<HavenRangeEntry> HavensRange { get; private set; } = new List<HavenRangeEntry>();

        public ResourcePack StockedResources = new ResourcePack();

        public MissionTagDef HavenEnvironmentTag { get; set; }

        /// <summary>
        /// Keeps only entries where this haven lies inside the other haven's current range; for
        /// example, an entry at distance 300 whose haven has range 450 counts as covering.
        /// </summary>
        public IEnumerable<HavenRangeEntry> CoveredByHavens => HavensRange.Where((HavenRangeEntry h) => h.Distance < h.Haven.Range.Range);

        public GeoHavenDef HavenDef => this.Def<GeoHavenDef>();

        public GeoSite Site { get; private set; }

        public MistRepeller MistRepeller { get; private set; }

        public GeoScanComponent Scanner { get; private set; }

        /// <summary>
        /// Values below zero are clamped to zero, and zero destroys the site; for example, setting
        /// -30 stores 0 and calls DestroySite. Any real change recomputes zone stats and this
        /// haven's range. Assigning the current value does nothing.
        /// </summary>
        public int Population
        {
            get
            {
                return _population;
            }
            set
            {
                if (_population != value)
                {
                    _population = Math.Max(0, value);
                    if (_population == 0)
                    {
                        Site.DestroySite();
                    }
                    ZonesStats.UpdateZonesStats();
                    UpdateRange();
                }
            }
        }

        public GeoHavenLeader Leader { get; private set; }

        public GeoCharacter AvailableRecruit { get; private set; }

        public GeoRangeComponent Range { get; private set; }

        public GeoPopulationRangeComponent PopulationRange { get; private set; }

        /// <summary>
        /// Neutral-owned havens never offer recruits, whatever their zones allow.
        /// </summary>
        public bool IsRecruitmentEnabled => !Site.Owner.IsNeutralFaction && ZonesStats.CanRecruit;

        public HavenZonesStats ZonesStats { get; private set; }

        public string LeaderName => Leader.GetName();

        public IEnumerable<GeoHavenZone> Zones => _zones;

        public HavenAlertLevel AlertLevel { get; private set; }

        public int AlienAttackImmunityCounter { get; private set; }

        public event Action<GeoHaven, GeoHavenZone> OnZoneCompleted;

        /// <summary>
        /// ZonesStats must exist before anything reads or changes Population or zones, because the
        /// setter and BuildZone both call UpdateZonesStats.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            ZonesStats = new HavenZonesStats(this);
            ZonesStats.OnZoneStatsUpdated += Haven_OnZoneStatsUpdated;
        }

        /// <summary>
        /// Replaces the leader. Any old leader is first killed, which unsubscribes its Phoenix
        /// relation handler. The new leader gets a random identity from the owner faction and a
        /// random starting attitude toward every faction listed in the owner's diplomacy table. Its
        /// Phoenix relation is then watched so that the recruit can be removed when that attitude
        /// falls to zero or below.
        /// </summary>
        public void SpawnNewLeader()
        {
            if (Leader != null)
            {
                KillLeader();
            }
            PartyDiplomacySettingsDef diplomacySettings = GameUtl.GameComponent<SharedData>().DiplomacySettings;
            CharacterIdentity id = Site.GeoLevel.CharacterGenerator.GenerateRandomSoldierIdentity(Site.Owner, default(RandomIdentityOptions));
            Leader = new GeoHavenLeader(Site.Owner, Site.GeoLevel.CreateGeoUnitId(), id);
            Leader.Diplomacy = new PartyDiplomacy(Leader, diplomacySettings);
            foreach (DiplomacyRelation diplomacyEntry in Site.Owner.Def.DiplomacyTable)
            {
                GeoFaction faction = Site.GeoLevel.GetFaction(diplomacyEntry.WithFaction);
                int attitude = diplomacyEntry.LeaderDiplomacy.RandomValue();
                Leader.Diplomacy.StartRelations(faction, attitude);
            }
            if (_leaderDiplomacyUpdateable != null)
            {
                _leaderDiplomacyUpdateable.Stop();
            }
            // The timer is started for every leader, while UpdateLeaderDiplomacy runs its
            // faction-drift branch only when the owner def sets UpdateDiplomacyWithFactions.
            _leaderDiplomacyUpdateable = Site.Timing.Start(UpdateLeaderDiplomacy, NextUpdate.After(LeaderDiplomacyUpdateInterval));
            Leader.Diplomacy.GetRelation(Site.GeoLevel.PhoenixFaction).OnDiplomacyChanged += PhoenixFactionDiplomacy_OnDiplomacyChanged;
        }

        /// <summary>
        /// Expects a current leader, since it dereferences Leader before clearing it. It detaches
        /// the Phoenix relation handler, stops the diplomacy timer and drops both references.
        /// </summary>
        public void KillLeader()
        {
            Leader.Diplomacy.GetRelation(Site.GeoLevel.PhoenixFaction).OnDiplomacyChanged -= PhoenixFactionDiplomacy_OnDiplomacyChanged;
            Leader = null;
            if (_leaderDiplomacyUpdateable != null)
            {
                _leaderDiplomacyUpdateable.Stop();
            }
            _leaderDiplomacyUpdateable = null;
        }

        /// <summary>
        /// Four gates in order: the haven has room under MaxZones; a unique zone def is not already
        /// built in any haven of the same owner; this haven's existing zone of that def is below
        /// MaxZoneCount; and, for an upgrade, the predecessor zone is present here.
        /// </summary>
        public bool CanBuildZone(GeoHavenZoneDef zone)
        {
            if (_zones.Count >= HavenDef.MaxZones)
            {
                return false;
            }
            if (zone.IsUnique && Site.Owner.Havens.Any((GeoHaven h) => h.Zones.Any((GeoHavenZone z) => z.Def == zone)))
            {
                return false;
            }
            if ((_zones.FirstOrDefault((GeoHavenZone z) => z.Def == zone)?.ZoneCount ?? 0) >= zone.MaxZoneCount)
            {
                return false;
            }
            if (zone.UpgradeFromZone != null && !_zones.Any((GeoHavenZone z) => z.Def == zone.UpgradeFromZone))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a new zone, or upgrades one. For an upgrade, the predecessor is found by def and
        /// the new zone takes its list index. The predecessor is detached and removed, an ongoing
        /// defense mission against it is retargeted, and a recruit is dropped if the old zone
        /// provided recruitment. A missing predecessor throws unless instantBuild is set, in which
        /// case the zone is simply appended. Stats are recomputed after insertion so the new zone
        /// counts immediately.
        /// </summary>
        public GeoHavenZone BuildZone(GeoHavenZoneDef zoneDef, bool instantBuild = false, int amount = 1, bool triggerZoneConstructed = true)
        {
            GeoHavenZone geoHavenZone = new GeoHavenZone(zoneDef, amount);
            int zoneIndex = _zones.Count;
            if (geoHavenZone.Def.UpgradeFromZone != null)
            {
                GeoHavenZone replacedZone = _zones.FirstOrDefault((GeoHavenZone z) => z.Def == geoHavenZone.Def.UpgradeFromZone);
                if (replacedZone == null && !instantBuild)
                {
                    throw new Exception($"Upgrade zone for '{zoneDef} in {Site}' not found!");
                }
                if (replacedZone != null)
                {
                    zoneIndex = _zones.IndexOf(replacedZone);
                    UninitZone(replacedZone);
                    _zones.Remove(replacedZone);
                    if (Site.ActiveMission is GeoHavenDefenseMission geoHavenDefenseMission && geoHavenDefenseMission.AttackedZone == replacedZone)
                    {
                        geoHavenDefenseMission.AttackedZone = geoHavenZone;
                    }
                    if (replacedZone.Def.ProvidesRecruitment && AvailableRecruit != null)
                    {
                        RemoveRecruit();
                    }
                }
            }
            _zones.Insert(zoneIndex, geoHavenZone);
            InitZone(geoHavenZone);
            if (instantBuild)
            {
                // Finishing production at once; triggerZoneConstructed controls whether the
                // constructed event, with its attitude changes and elite recruit spawn, fires.
                geoHavenZone.CompleteProduction(triggerZoneConstructed);
            }
            ZonesStats.UpdateZonesStats();
            return geoHavenZone;
        }

        /// <summary>
        /// Links the zone back to this haven and listens for its state changes and completion;
        /// needed for freshly built zones and for zones restored from a save.
        /// </summary>
        private void InitZone(GeoHavenZone zone)
        {
            zone.Haven = this;
            zone.OnStateChanged += Zone_OnStateChanged;
            zone.OnZoneConstructed += Zone_OnZoneConstructed;
        }

        private void UninitZone(GeoHavenZone zone)
        {
            zone.Haven = null;
        }

        /// <summary>
        /// Residents not covered by food output; for example, population 1000 with food 800 leaves
        /// 200 starving, and food above population gives 0.
        /// </summary>
        public int GetStarvingPopulation()
        {
            int food = ZonesStats.GetTotalHavenOutput().Food;
            return Math.Max(0, Population - food);
        }

        /// <summary>
        /// Deaths are a flat amount plus a rounded-up share of the starving, with separate settings
        /// inside the mist. For example, 200 starving with a share of 0.1 and a flat of 5 gives 5 +
        /// ceil(20) = 25; no starvation gives 0.
        /// </summary>
        public int GetDyingPopulation()
        {
            int starvingPopulation = GetStarvingPopulation();
            if (starvingPopulation > 0)
            {
                bool isInMist = Site.IsInMist;
                float deathsPart = (isInMist ? HavenDef.StarvationMistDeathsPart : HavenDef.StarvationDeathsPart);
                return (isInMist ? HavenDef.StarvationMistDeathsFlat : HavenDef.StarvationDeathsFlat) + (int)Math.Ceiling(deathsPart * starvingPopulation);
            }
            return 0;
        }

        /// <summary>
        /// Predicts the same net change that UpdatePerDay applies, but without changing any haven.
        /// It subtracts deaths and, when the zones drain population, adds a rounded-up share of
        /// each functioning haven in range, capped at that haven's population.
        /// </summary>
        public int GetPopulationChange()
        {
            int populationChange = -GetDyingPopulation();
            if (ZonesStats.PopulationDrainPart > 0f)
            {
                foreach (GeoSite havenSite in Range.SitesInRange.Where((GeoSite s) => s.Type == GeoSiteType.Haven && s.State == GeoSiteState.Functioning))
                {
                    GeoHaven otherHaven = havenSite.GetComponent<GeoHaven>();
                    int drainedPopulation = Math.Min(otherHaven.Population, Mathf.CeilToInt(otherHaven.Population * ZonesStats.PopulationDrainPart));
                    if (drainedPopulation > 0)
                    {
                        populationChange += drainedPopulation;
                    }
                }
            }
            return populationChange;
        }

        /// <summary>
        /// Rolls for a recruit. The chance is half the leader's Phoenix attitude (integer division)
        /// plus the base chance, scaled by how far Phoenix is below its soldier cap. For example,
        /// attitude 40 and base 10 give 30; a cap of 20 with 4 Phoenix characters scales by 0.8 to
        /// 24, so Random.Range(0, 100) &lt; 24 succeeds 24 times in 100. At or above the cap the
        /// chance is zero or negative, and the roll is skipped.
        /// </summary>
        public bool CheckShouldSpawnRecruit()
        {
            if (!IsRecruitmentEnabled || !ZonesStats.CanGenerateRecruit)
            {
                return false;
            }
            GeoFaction phoenixFaction = Site.GeoLevel.PhoenixFaction;
            PartyDiplomacy.Relation relation = Leader.Diplomacy.GetRelation(phoenixFaction);
            if (relation.Diplomacy <= 0)
            {
                return false;
            }
            int recruitChance = relation.Diplomacy / 2 + HavenDef.RecruitmentBaseChance;
            float capFactor = (float)(HavenDef.PhoenixSoldiersCap - phoenixFaction.Characters.Count()) / HavenDef.PhoenixSoldiersCap;
            recruitChance = Mathf.RoundToInt(recruitChance * capFactor);
            if (recruitChance <= 0)
            {
                return false;
            }
            return UnityEngine.Random.Range(0, 100) < recruitChance;
        }

        /// <summary>
        /// Overwrites the haven from a preset. Existing zones are detached and replaced by
        /// instantly built preset zones with constructed events suppressed, so the presets cause no
        /// attitude changes and spawn no recruit. A leader must already exist, because its name and
        /// Phoenix attitude are set here. Site tags are cleared and replaced by the preset tag, if
        /// it has one.
        /// </summary>
        public void ApplyHavenSettings(HavenSetting settings)
        {
            Site.SiteName = settings.HavenName;
            Site.Motto = settings.HavenMotto;
            foreach (GeoHavenZone zone in _zones)
            {
                UninitZone(zone);
            }
            _zones.Clear();
            foreach (GeoHavenZoneDef presetZone in settings.Zones)
            {
                BuildZone(presetZone, instantBuild: true, 1, triggerZoneConstructed: false);
            }
            Site.EncounterID = settings.EncounterID;
            Leader.Identity.Name = settings.LeaderName.Localize();
            Leader.Diplomacy.SetDiplomacy(Site.GeoLevel.PhoenixFaction, settings.AttitudeToPhoenix);
            HavenEnvironmentTag = settings.HavenEnvironmentTag;
            Site.SiteTags.Clear();
            if (!string.IsNullOrEmpty(settings.SiteTag))
            {
                Site.SiteTags.Add(settings.SiteTag);
            }
        }

        /// <summary>
        /// Lists only positive contributions for the chosen stat: each zone's modifier, the
        /// population output, and one combined nearby-haven bonus. Stat types without a case return
        /// an empty list.
        /// </summary>
        public List<HavenStatModifier> GetStatBreakdown(HavenStatType type)
        {
            List<HavenStatModifier> modifiers = new List<HavenStatModifier>();
            switch (type)
            {
                case HavenStatType.Deployment:
                    modifiers.AddRange(_zones.Where((GeoHavenZone z) => z.DeploymentModifier > 0).Select((GeoHavenZone z) => new HavenStatModifier(z.DeploymentModifier, z, HavenStatModifierSourceType.Zone)));
                    if (ZonesStats.PopulationOutput.Deployment > 0)
                    {
                        modifiers.Add(new HavenStatModifier(ZonesStats.PopulationOutput.Deployment, this, HavenStatModifierSourceType.Population));
                    }
                    {
                        int deployment = ZonesStats.GetOtherHavensBonuses().Deployment;
                        if (deployment > 0)
                        {
                            modifiers.Add(new HavenStatModifier(deployment, this, HavenStatModifierSourceType.NearbyHaven));
                        }
                        break;
                    }
                case HavenStatType.Food:
                    modifiers.AddRange(_zones.Where((GeoHavenZone z) => z.FoodModifier > 0).Select((GeoHavenZone z) => new HavenStatModifier(z.FoodModifier, z, HavenStatModifierSourceType.Zone)));
                    if (ZonesStats.PopulationOutput.Food > 0)
                    {
                        modifiers.Add(new HavenStatModifier(ZonesStats.PopulationOutput.Food, this, HavenStatModifierSourceType.Population));
                    }
                    {
                        int food = ZonesStats.GetOtherHavensBonuses().Food;
                        if (food > 0)
                        {
                            modifiers.Add(new HavenStatModifier(food, this, HavenStatModifierSourceType.NearbyHaven));
                        }
                        break;
                    }
                case HavenStatType.Production:
                    modifiers.AddRange(_zones.Where((GeoHavenZone z) => z.ProductionModifier > 0).Select((GeoHavenZone z) => new HavenStatModifier(z.ProductionModifier, z, HavenStatModifierSourceType.Zone)));
                    if (ZonesStats.PopulationOutput.Production > 0)
                    {
                        modifiers.Add(new HavenStatModifier(ZonesStats.PopulationOutput.Production, this, HavenStatModifierSourceType.Population));
                    }
                    {
                        int production = ZonesStats.GetOtherHavensBonuses().Production;
                        if (production > 0)
                        {
                            modifiers.Add(new HavenStatModifier(production, this, HavenStatModifierSourceType.NearbyHaven));
                        }
                        break;
                    }
            }
            return modifiers;
        }

        /// <summary>
        /// Uses the same output checks as GetResourceTrading: production means materials, food
        /// means supplies, and research means tech. A neutral owner offers nothing.
        /// </summary>
        public bool DoesOfferResource(ResourceType type)
        {
            if (Site.Owner.IsNeutralFaction)
            {
                return false;
            }
            switch (type)
            {
                case ResourceType.Materials:
                    return ZonesStats.ZoneOutput.Production > 0;
                case ResourceType.Supplies:
                    return ZonesStats.ZoneOutput.Food > 0;
                case ResourceType.Tech:
                    return ZonesStats.Research > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds trade offers by pairing each resource the haven produces with each of the three
        /// it does not produce. For example, output of production and food but no research gives
        /// offers of materials-for-tech and supplies-for-tech. A pair appears only if the owner def
        /// has a matching ratio.
        /// </summary>
        public List<HavenTradingEntry> GetResourceTrading()
        {
            List<ResourceType> hasResources = new List<ResourceType>();
            List<ResourceType> wantedResources = new List<ResourceType>
            {
                ResourceType.Materials,
                ResourceType.Supplies,
                ResourceType.Tech
            };
            List<HavenTradingEntry> tradingEntries = new List<HavenTradingEntry>();
            if (Site.Owner.IsNeutralFaction)
            {
                return tradingEntries;
            }
            if (ZonesStats.ZoneOutput.Production > 0)
            {
                hasResources.Add(ResourceType.Materials);
            }
            if (ZonesStats.ZoneOutput.Food > 0)
            {
                hasResources.Add(ResourceType.Supplies);
            }
            if (ZonesStats.Research > 0)
            {
                hasResources.Add(ResourceType.Tech);
            }
            // What remains in wantedResources are the resources the haven wants in exchange.
            wantedResources.RemoveAll((ResourceType r) => hasResources.Contains(r));
            foreach (ResourceType giveResource in hasResources)
            {
                foreach (ResourceType needResource in wantedResources)
                {
                    GeoFaction owner = Site.Owner;
                    int roundedValue = StockedResources.ByResourceType(giveResource).RoundedValue;
                    // Ratios are written from the trading partner's side: the partner offers what
                    // the haven wants and receives what the haven gives, so the quantities below
                    // are swapped into the haven's point of view.
                    TradingRatio tradingRatio = owner.Def.ResourceTradingRatios.FirstOrDefault((TradingRatio r) => r.OfferResource == needResource && r.RecieveResource == giveResource);
                    if (tradingRatio != null)
                    {
                        tradingEntries.Add(new HavenTradingEntry
                        {
                            HavenOffers = giveResource,
                            HavenWants = needResource,
                            ResourceStock = roundedValue,
                            OfferQuantity = tradingRatio.RecieveQuantity,
                            WantsQuantity = tradingRatio.OfferQuantity
                        });
                    }
                }
            }
            return tradingEntries;
        }

        /// <summary>
        /// Applies offerAmount trades. For example, OfferQuantity 3 and amount 2 take 6 of the
        /// offered resource from the haven's stock and credit the faction with 6. WantsQuantity
        /// times amount is debited from the faction and added to the haven's stock. The stock is
        /// set without any floor at zero.
        /// </summary>
        public void TradeResource(GeoFaction faction, HavenTradingEntry offer, int offerAmount = 1)
        {
            int stock = StockedResources.ByResourceType(offer.HavenOffers).RoundedValue;
            int offeredQuantity = offer.OfferQuantity * offerAmount;
            stock -= offeredQuantity;
            StockedResources.Set(new ResourceUnit(offer.HavenOffers, stock));
            int wantedQuantity = offer.WantsQuantity * offerAmount;
            StockedResources.AddUnique(new ResourceUnit(offer.HavenWants, wantedQuantity));
            ResourcePack resourcePack = new ResourcePack();
            resourcePack.Add(new ResourceUnit(offer.HavenWants, -wantedQuantity));
            resourcePack.Add(new ResourceUnit(offer.HavenOffers, offeredQuantity));
            faction.Wallet.Apply(resourcePack, OperationReason.Purchase);
            AmplitudeWebClient instance = AmplitudeWebClient.Instance;
            if (faction == Site.GeoLevel.ViewerFaction)
            {
                Site.GeoLevel.AchievmentTracker.TradeResourcesProgress(resourcePack);
            }
            if (instance.Enabled)
            {
                instance.OnResourcesChanged(resourcePack, "Trade");
            }
        }

        /// <summary>
        /// Refreshes only the displayed stock of an entry, for use after TradeResource or a daily
        /// restock changed StockedResources.
        /// </summary>
        public void UpdateTradingOffer(ref HavenTradingEntry offer)
        {
            offer.ResourceStock = StockedResources.ByResourceType(offer.HavenOffers).RoundedValue;
        }

        /// <summary>
        /// Scales the cached base cost by the faction's recruitment modifier, or 1 when it has
        /// none, and by the difficulty's price modifier. For example, 100 materials at 0.8 and 1.25
        /// cost 100.
        /// </summary>
        public ResourcePack GetRecruitCost(GeoFaction forFaction)
        {
            ResourcePack resourcePack = new ResourcePack(_baseRecruitCost, true);
            float recruitmentModifier = forFaction.FactionStatModifiers?.RecruitmentModifier ?? 1f;
            return resourcePack * recruitmentModifier * Site.GeoLevel.CurrentDifficultyLevel.RecruitmentPriceModifier;
        }

        /// <summary>
        /// Prices the current recruit. If a ground vehicle def's class tags are all on the recruit,
        /// the first such def's manufacture price is used. Otherwise the recruit's armour,
        /// equipment and inventory prices are summed and the owner's extra soldier cost is added.
        /// In both cases mutagen is swapped for twice as many supplies: 10 mutagen becomes 0
        /// mutagen and 20 supplies. Requires AvailableRecruit to be set.
        /// </summary>
        private void CalculateBaseRecruitCost()
        {
            _baseRecruitCost = new ResourcePack();
            GroundVehicleItemDef groundVehicleItemDef = GameUtl.GameComponent<DefRepository>().GetAllDefs<GroundVehicleItemDef>().FirstOrDefault((GroundVehicleItemDef v) => v.VehicleClassDef.GetGameTags().All((GameTagDef t) => AvailableRecruit.GameTags.Contains(t)));
            if (groundVehicleItemDef != null)
            {
                _baseRecruitCost.AddUniqueRange(groundVehicleItemDef.ManufacturePrice);
            }
            else
            {
                foreach (GeoItem item in AvailableRecruit.ArmourItems.Concat(AvailableRecruit.EquipmentItems).Concat(AvailableRecruit.InventoryItems))
                {
                    _baseRecruitCost.AddUniqueRange(item.ItemDef.ManufacturePrice);
                }
            }
            float mutagenAmount = _baseRecruitCost.ByResourceType(ResourceType.Mutagen).Value;
            _baseRecruitCost.AddUnique(new ResourceUnit(ResourceType.Mutagen, 0f - mutagenAmount));
            _baseRecruitCost.AddUnique(new ResourceUnit(ResourceType.Supplies, mutagenAmount * 2f));
            if (groundVehicleItemDef == null)
            {
                _baseRecruitCost.AddUniqueRange(Site.Owner.Def.SoldierRecruitAdditionalCost);
            }
        }

        /// <summary>
        /// Replaces any current recruit, which is destroyed first, with a newly generated one.
        /// Elite generation follows the zone stats, and a class can be forced. The generator may
        /// return null, in which case no character is added and the cost is left as it was.
        /// </summary>
        public void SpawnNewRecruit(CharacterClassDef specificClass = null)
        {
            RecruitChecked = false;
            if (AvailableRecruit != null)
            {
                KillRecruit();
            }
            AvailableRecruit = Site.GeoLevel.CharacterGenerator.GenerateHavenRecruit(Site.Owner, 500, ZonesStats.CanGenerateEliteRecruit, specificClass);
            if (AvailableRecruit != null)
            {
                Site.AddCharacter(AvailableRecruit);
                CalculateBaseRecruitCost();
            }
            Site.RefreshVisuals();
        }

        /// <summary>
        /// Destroys the recruit's tactical unit as well as detaching it from the site. It does not
        /// refresh visuals, so callers that need that refresh do it themselves.
        /// </summary>
        public void KillRecruit()
        {
            Site.GeoLevel.DestroyTacUnit(AvailableRecruit);
            Site.RemoveCharacter(AvailableRecruit);
            AvailableRecruit = null;
        }

        /// <summary>
        /// Detaches the recruit without destroying it, for cases where the character lives on
        /// elsewhere or its zone was replaced.
        /// </summary>
        public void RemoveRecruit()
        {
            Site.RemoveCharacter(AvailableRecruit);
            AvailableRecruit = null;
            Site.RefreshVisuals();
        }

        /// <summary>
        /// Charges the vehicle owner's wallet first, then hands the recruit over through a faction
        /// reward from this haven, which places the unit and reports its container. The recruit is
        /// then only detached, not destroyed, because it now belongs to the buyer. Returns null and
        /// logs an error when no recruit is available.
        /// </summary>
        public IGeoCharacterContainer TakeRecruit(GeoVehicle vehicle)
        {
            if (AvailableRecruit == null)
            {
                Debug.LogError("Trying to recruit from haven " + Site.LocalizedSiteName + " that does not have any recruits!", this);
                return null;
            }
            ResourcePack recruitCost = GetRecruitCost(vehicle.Owner);
            vehicle.Owner.Wallet.Take(recruitCost, OperationReason.Purchase);
            GeoFactionReward geoFactionReward = new GeoFactionReward
            {
                Reason = "Buy",
                SourceFaction = Site.Owner,
                Units = { AvailableRecruit }
            };
            geoFactionReward.Apply(vehicle.Owner, Site, vehicle);
            IGeoCharacterContainer container = geoFactionReward.ApplyResult.Units.FirstOrDefault().Container;
            RemoveRecruit();
            AmplitudeWebClient instance = AmplitudeWebClient.Instance;
            if (instance.Enabled)
            {
                instance.OnResourcesTaken(recruitCost, "Recruit");
            }
            return container;
        }

        /// <summary>
        /// Daily tick, skipped unless the site is functioning. Population changes first, and the
        /// site can be destroyed there if the population reaches zero, so the state is checked
        /// again before the alert, immunity and restock steps.
        /// </summary>
        public void UpdatePerDay()
        {
            if (Site.State != GeoSiteState.Functioning)
            {
                return;
            }
            int populationChange = -GetDyingPopulation();
            if (ZonesStats.PopulationDrainPart > 0f)
            {
                foreach (GeoSite havenSite in Range.SitesInRange.Where((GeoSite s) => s.Type == GeoSiteType.Haven && s.State == GeoSiteState.Functioning))
                {
                    GeoHaven otherHaven = havenSite.GetComponent<GeoHaven>();
                    int drainedPopulation = Math.Min(otherHaven.Population, Mathf.CeilToInt(otherHaven.Population * ZonesStats.PopulationDrainPart));
                    if (drainedPopulation > 0)
                    {
                        populationChange += drainedPopulation;
                        // Draining moves people for real here: each functioning haven in range
                        // loses what this one gains.
                        otherHaven.Population -= drainedPopulation;
                    }
                }
            }
            if (populationChange != 0)
            {
                Population += populationChange;
            }
            // Construction pauses while a mission is active at the site.
            if (Site.ActiveMission == null)
            {
                // Production goes to unfinished zones in descending build priority. The query is
                // re-evaluated on each loop pass, so a zone that becomes functioning drops out and
                // the next one receives the leftover returned by AddProduction.
                IOrderedEnumerable<GeoHavenZone> unfinishedZones = from z in _zones
                                                                     where !(z.State == GeoHavenZoneState.Functioning)
                                                                     orderby z.BuildPriority descending
                                                                     select z;
                GeoHavenZone geoHavenZone = unfinishedZones.FirstOrDefault();
                int productionLeft = ZonesStats.GetTotalHavenOutput().Production;
                while (geoHavenZone != null && productionLeft > 0)
                {
                    productionLeft = geoHavenZone.AddProduction(productionLeft);
                    if (productionLeft == 0)
                    {
                        break;
                    }
                    geoHavenZone = unfinishedZones.FirstOrDefault();
                }
            }
            if (Site.State != GeoSiteState.Functioning)
            {
                return;
            }
            if (AlertLevel != HavenAlertLevel.Normal)
            {
                Debug.Log($"Alert CD: {AlertCooldownDaysLeft}");
                // The level drops only when the counter hits exactly zero after the decrement.
                AlertCooldownDaysLeft--;
                if (AlertCooldownDaysLeft == 0)
                {
                    DecreaseAlertness();
                }
            }
            if (AlienAttackImmunityCounter > 0)
            {
                // The immunity counter is kept in hours, so one day removes 24, clamped at zero.
                DecreaseAlienAttackImmunityCounter(24);
            }
            StockTradingResources();
        }

        /// <summary>
        /// Rebuilds the trade stock from scratch each day. Each base quantity is scaled by (1 +
        /// population / baseline) and by the leader's Phoenix attitude mapped onto 0..1. For
        /// example, 100 base, population 2000, baseline 1000, attitude 50 and max 100 give 100 × 3
        /// × 0.75 = 225, rounded up. An attitude of -max gives 0. Requires a leader.
        /// </summary>
        public void StockTradingResources()
        {
            GeoFaction owner = Site.Owner;
            GeoFaction phoenixFaction = Site.GeoLevel.PhoenixFaction;
            StockedResources.Clear();
            foreach (ResourceUnit tradeQuantity in owner.Def.TradeQuantities)
            {
                int stockAmount = tradeQuantity.RoundedValue;
                float stockFactor = 1f;
                stockFactor += (float)Population / HavenDef.TradingPopulationBaseline;
                float attitudeFactor = (Leader.Diplomacy.GetDiplomacy(phoenixFaction) + owner.Diplomacy.MaxDiplomacy) / (float)(2 * owner.Diplomacy.MaxDiplomacy);
                stockFactor *= attitudeFactor;
                stockAmount = Mathf.CeilToInt(stockAmount * stockFactor);
                StockedResources.Add(new ResourceUnit(tradeQuantity.Type, stockAmount));
            }
        }

        /// <summary>
        /// Keeps the counter between zero and the def's maximum.
        /// </summary>
        public void DecreaseAlienAttackImmunityCounter(int amount = 1)
        {
            AlienAttackImmunityCounter = Mathf.Clamp(AlienAttackImmunityCounter - amount, 0, HavenDef.AlienAttackImmunityCounter);
        }

        public void ResetAlienAttackImmunityCounter()
        {
            AlienAttackImmunityCounter = HavenDef.AlienAttackImmunityCounter;
        }

        /// <summary>
        /// Gathers the missions the haven can offer: the active mission's def, stealing an aircraft
        /// when an owner vehicle is parked here, assassination while a leader lives, and each
        /// zone's incursion missions. A neutral site offers none.
        /// </summary>
        public List<TacMissionTypeDef> GetAvailableMissions(GeoFaction forFaction)
        {
            if (Site.IsNeutralSite)
            {
                return new List<TacMissionTypeDef>();
            }
            List<TacMissionTypeDef> availableMissions = new List<TacMissionTypeDef>();
            if (Site.ActiveMission != null)
            {
                availableMissions.Add(Site.ActiveMission.MissionDef);
            }
            StealAircraftMissionTypeDef availableStealAircraftMission = GetAvailableStealAircraftMission();
            if (availableStealAircraftMission != null)
            {
                availableMissions.Add(availableStealAircraftMission);
            }
            if (Leader != null && Site.GeoLevel.AvailableMissionTypes.OfType<AssassinateLeaderMissionTypeDef>().FirstOrDefault() != null)
            {
                availableMissions.Add(Site.GeoLevel.AvailableMissionTypes.OfType<AssassinateLeaderMissionTypeDef>().FirstOrDefault());
            }
            foreach (GeoHavenZone zone in _zones)
            {
                foreach (TacMissionTypeDef incursionMission in GetIncursionMissionsForZone(zone, forFaction))
                {
                    availableMissions.Add(incursionMission);
                }
            }
            return availableMissions;
        }

        /// <summary>
        /// Available only if a vehicle of the site's owner is present and the level lists this
        /// mission type.
        /// </summary>
        public StealAircraftMissionTypeDef GetAvailableStealAircraftMission()
        {
            if (Site.Vehicles.Any((GeoVehicle vehicle) => vehicle.Owner == Site.Owner) && Site.GeoLevel.AvailableMissionTypes.OfType<StealAircraftMissionTypeDef>().FirstOrDefault() != null)
            {
                return Site.GeoLevel.AvailableMissionTypes.OfType<StealAircraftMissionTypeDef>().FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Lists a zone's missions, excluding aircraft theft, which
        /// GetAvailableStealAircraftMission handles. Sabotage stays only if another faction has an
        /// accepted aggression request against this owner aimed at this zone's def; otherwise it is
        /// filtered out. A neutral owner yields nothing.
        /// </summary>
        public IEnumerable<TacMissionTypeDef> GetIncursionMissionsForZone(GeoHavenZone zone, GeoFaction incursingFaction)
        {
            if (Site.Owner.IsNeutralFaction)
            {
                return Enumerable.Empty<TacMissionTypeDef>();
            }
            IEnumerable<TacMissionTypeDef> incursionMissions = zone.Def.AvailableMissions.Where((TacMissionTypeDef m) => !(m is StealAircraftMissionTypeDef));
            SabotageZoneMissionTypeDef sabotage = zone.Def.AvailableMissions.OfType<SabotageZoneMissionTypeDef>().FirstOrDefault();
            if (sabotage != null)
            {
                bool sabotageRequested = false;
                if (Site.GeoLevel.FactionsWithDiplomacy.Where((GeoFaction f) => f != incursingFaction).Select((GeoFaction f) => f.Diplomacy.GetFactionDiplomacyState(incursingFaction).AggresionMission).Where((FactionAggressionRequest r) => r != null && r.AgainstFaction == Site.Owner.Def)
                    .Any((FactionAggressionRequest r) => r.Accepted && r.AgainstZoneType == zone.Def))
                {
                    sabotageRequested = true;
                }
                if (!sabotageRequested)
                {
                    return incursionMissions.Where((TacMissionTypeDef m) => m != sabotage);
                }
            }
            return incursionMissions;
        }

        /// <summary>
        /// Returns the active mission unchanged if it already has this def, even when wireMission
        /// is false. Otherwise the zone defaults to the first one listing the def, and a mission
        /// object matching the def type is built. Unknown types throw, as does aircraft theft with
        /// no owner vehicle present. Only wired missions become the site's active mission.
        /// </summary>
        public GeoMission PrepareHavenMission(TacMissionTypeDef missionTypeDef, GeoHavenZone zone = null, bool wireMission = true)
        {
            if (Site.ActiveMission != null && Site.ActiveMission.MissionDef == missionTypeDef)
            {
                return Site.ActiveMission;
            }
            zone = zone ?? Zones.FirstOrDefault((GeoHavenZone z) => z.Def.AvailableMissions.Contains(missionTypeDef));
            GeoMission geoMission = null;
            if (missionTypeDef is SabotageZoneMissionTypeDef sabotageMissionDef)
            {
                geoMission = new GeoSabotageZoneMission(sabotageMissionDef, Site, zone);
            }
            else if (missionTypeDef is StealCratesMissionTypeDef stealMissionTypeDef)
            {
                geoMission = new GeoStealResourcesFromHavenMission(stealMissionTypeDef, Site, zone);
            }
            else if (missionTypeDef is AssassinateLeaderMissionTypeDef assassinateLeaderMissionTypeDef)
            {
                geoMission = new GeoAssassinateHavenLeaderMission(assassinateLeaderMissionTypeDef, Site);
            }
            else if (missionTypeDef is StealAircraftMissionTypeDef stealAircraftMissionTypeDef)
            {
                GeoVehicle geoVehicle = Site.Vehicles.FirstOrDefault((GeoVehicle v) => v.Owner == Site.Owner);
                if (geoVehicle == null)
                {
                    throw new InvalidOperationException("Haven " + Site.LocalizedSiteName + " does not have any owned aircrafts!");
                }
                geoMission = new GeoStealAircraftMission(stealAircraftMissionTypeDef, Site, zone, geoVehicle);
            }
            else if (missionTypeDef is StealResearchMissionTypeDef stealResearchMissionDef)
            {
                geoMission = new GeoStealResearchMission(stealResearchMissionDef, Site, zone);
            }
            if (geoMission == null)
            {
                throw new InvalidOperationException($"{missionTypeDef} is not a valid mission type for haven!");
            }
            if (wireMission)
            {
                Site.SetActiveMission(geoMission);
            }
            return geoMission;
        }

        /// <summary>
        /// Builds missions for preview without making any of them active; an already active mission
        /// of a requested def is returned as is.
        /// </summary>
        public List<GeoMission> PrepareDummyMissions(IEnumerable<TacMissionTypeDef> missionDefs, GeoHavenZone zone = null)
        {
            List<GeoMission> dummyMissions = new List<GeoMission>();
            foreach (TacMissionTypeDef missionDef in missionDefs)
            {
                dummyMissions.Add(PrepareHavenMission(missionDef, zone, wireMission: false));
            }
            return dummyMissions;
        }

        /// <summary>
        /// Daily leader tick. While the leader is hostile to Phoenix and the site has addons, all
        /// addons are removed with a chance of -attitude / max; for example, -25 out of 100 gives a
        /// 25% chance. The leader's stance toward each faction can also drift one point toward the
        /// owner's stance, with a chance of |gap| / (2 × max): a gap of 40 and max 100 gives 20%.
        /// </summary>
        private NextUpdate UpdateLeaderDiplomacy(Timing timing)
        {
            if (Site.Addons.Count > 0)
            {
                int diplomacy = Leader.Diplomacy.GetDiplomacy(Site.GeoLevel.PhoenixFaction);
                if (diplomacy < 0 && UnityEngine.Random.Range(0, Leader.Diplomacy.MaxDiplomacy) < -diplomacy)
                {
                    while (Site.Addons.Count > 0)
                    {
                        Site.RemoveAddon(Site.Addons.First());
                    }
                }
            }
            if (Leader.Faction.Def.UpdateDiplomacyWithFactions)
            {
                foreach (IDiplomaticPartyKey relatedParty in Leader.Diplomacy.RelatedParties)
                {
                    if (!(relatedParty is GeoFaction geoFaction))
                    {
                        continue;
                    }
                    int diplomacyGap = Site.Owner.Diplomacy.GetDiplomacy(geoFaction) - Leader.Diplomacy.GetDiplomacy(geoFaction);
                    if (diplomacyGap != 0)
                    {
                        int absoluteGap = Math.Abs(diplomacyGap);
                        if (UnityEngine.Random.Range(0, 2 * Leader.Diplomacy.MaxDiplomacy) < absoluteGap)
                        {
                            Leader.Diplomacy.ModifyDiplomacy(geoFaction, Math.Sign(diplomacyGap));
                        }
                    }
                }
            }
            return NextUpdate.After(LeaderDiplomacyUpdateInterval);
        }

        /// <summary>
        /// Reacts to every stats recompute. Site production is reassigned only when research or
        /// production differs. A mist repeller is created the first time repeller range is positive
        /// and is then kept, with its range increase following the stats. Vision, range and
        /// population range are then refreshed in turn.
        /// </summary>
        private void Haven_OnZoneStatsUpdated(HavenZonesStats stats)
        {
            if (Site.SiteProduction.ByResourceType(ResourceType.Research).RoundedValue != ZonesStats.Research || Site.SiteProduction.ByResourceType(ResourceType.Production).RoundedValue != ZonesStats.ZoneOutput.Production)
            {
                Site.SiteProduction = ZonesStats.Production;
            }
            if (ZonesStats.MistRepellerRange.Value > 0f && MistRepeller == null)
            {
                MistRepeller = new MistRepeller();
                MistRepeller.Init(Site, HavenDef.MistRepellerRangeDef);
                MistRepeller.MaxRange = HavenDef.MaxMistRepellerRange;
            }
            if (MistRepeller != null)
            {
                MistRepeller.RangeIncrease = ZonesStats.MistRepellerRange;
            }
            UpdateSiteVision();
            UpdateRange();
            UpdatePopulationRange();
        }

        private void UpdateSiteVision()
        {
            // Adds the alien base target only once, so repeated stat updates do not stack
            // duplicates in SitesToFind.
            if (ZonesStats.ProvidesAlienBaseVision)
            {
                if (!Scanner.SitesToFind.Contains(GeoSiteType.AlienBase))
                {
                    Scanner.SitesToFind.Add(GeoSiteType.AlienBase);
                }
            }
            else
            {
                Scanner.SitesToFind.Remove(GeoSiteType.AlienBase);
            }
        }

        /// <summary>
        /// Range is population times the owner's per-capita factor plus a flat addition, scaled by
        /// the zone multiplier. For example, 1000 × 0.1 + 200 = 300, and × 1.5 gives 450. With no
        /// owner the range is left unchanged.
        /// </summary>
        private void UpdateRange()
        {
            if (!(Site.Owner == null))
            {
                float havenRange = _population * Site.Owner.Def.HavenPopulationToRange + Site.Owner.Def.HavenAdditionalRange;
                havenRange *= ZonesStats.RangeMultiplier;
                Range.Range = new EarthUnits(havenRange);
            }
        }

        /// <summary>
        /// Three fixed bands: below 5000 people the range is 0 km, above 15000 it is 190 km, and
        /// from 5000 to 15000 inclusive it is 100 km.
        /// </summary>
        private void UpdatePopulationRange()
        {
            if (Site.Owner == null)
            {
                return;
            }
            float kilometers = 0f;
            if (_population < 5000)
            {
                kilometers = 0f;
            }
            else if (_population > 15000)
            {
                kilometers = 190f;
            }
            else
            {
                kilometers = 100f;
            }
            PopulationRange.Range = new EarthUnits(kilometers);
        }

        private void Zone_OnStateChanged(GeoHavenZone zone)
        {
            ZonesStats.UpdateZonesStats();
        }

        /// <summary>
        /// On completion, each listed faction other than the owner's own shifts its attitude toward
        /// the owner by the table value, and the owner applies the matching secondary change. A
        /// zone providing elite recruitment spawns a fresh recruit when the leader likes Phoenix
        /// and recruitment is enabled, replacing any current one.
        /// </summary>
        private void Zone_OnZoneConstructed(GeoHavenZone zone)
        {
            foreach (KeyValuePair<PPFactionDef, int> attitudeChange in zone.Def.AttitudeChangeTable)
            {
                if (attitudeChange.Key != Site.Owner.Def.PPFactionDef)
                {
                    GeoFaction faction = Site.GeoLevel.GetFaction(attitudeChange.Key);
                    int attitudeDelta = attitudeChange.Value;
                    faction.Diplomacy.ModifyDiplomacy(Site.Owner, attitudeDelta);
                    Site.Owner.Diplomacy.ApplySecondaryFactionAttitudeChange(faction, attitudeDelta);
                }
            }
            if (zone.Def.ProvidesEliteRecruitment && Leader.Diplomacy.GetRelation(Site.GeoLevel.PhoenixFaction).Diplomacy > 0 && IsRecruitmentEnabled)
            {
                SpawnNewRecruit();
            }
            Site.RefreshVisuals();
            this.OnZoneCompleted?.Invoke(this, zone);
        }

        /// <summary>
        /// Updateable missions leave the alert level alone; any other finished mission raises it.
        /// </summary>
        private void Site_MissionEnded(GeoSite site, GeoMission mission)
        {
            if (!(mission is GeoUpdateableMission))
            {
                IncreaseAlertness();
            }
        }

        /// <summary>
        /// Steps up one level, staying at HighAlert, and always restarts the cooldown; so repeated
        /// raises at HighAlert only extend the wait.
        /// </summary>
        private void IncreaseAlertness()
        {
            switch (AlertLevel)
            {
                case HavenAlertLevel.Normal:
                    AlertLevel = HavenAlertLevel.Alert;
                    break;
                case HavenAlertLevel.Alert:
                    AlertLevel = HavenAlertLevel.HighAlert;
                    break;
            }
            AlertCooldownDaysLeft = HavenDef.AlertStateCooldownDays;
        }

        /// <summary>
        /// HighAlert drops to Alert with a fresh cooldown, and Alert drops to Normal with the
        /// counter at zero. With a 3-day cooldown, HighAlert reaches Normal after 6 daily ticks.
        /// Called at Normal, it only zeroes the counter.
        /// </summary>
        private void DecreaseAlertness()
        {
            bool restartCooldown = false;
            switch (AlertLevel)
            {
                case HavenAlertLevel.Alert:
                    AlertLevel = HavenAlertLevel.Normal;
                    break;
                case HavenAlertLevel.HighAlert:
                    AlertLevel = HavenAlertLevel.Alert;
                    restartCooldown = true;
                    break;
            }
            AlertCooldownDaysLeft = (restartCooldown ? HavenDef.AlertStateCooldownDays : 0);
        }

        /// <summary>
        /// When the site is destroyed or abandoned, its residents are shared evenly, by integer
        /// division, among functioning havens within its range: 1000 split among 3 gives 333 each.
        /// The field is then zeroed directly, the leader and recruit are removed, and the zones are
        /// cleared. Other states change nothing.
        /// </summary>
        private void Site_StateChanged(GeoSite site)
        {
            switch (site.State)
            {
                case GeoSiteState.Functioning:
                    return;
                case GeoSiteState.Destroyed:
                case GeoSiteState.Abandoned:
                    {
                        List<GeoSite> havensInRange = GeoMap.GetSitesInRange(Site, Range.Range, true, false).Where((GeoSite s) => s.Type == GeoSiteType.Haven && s.State == GeoSiteState.Functioning).ToList();
                        if (havensInRange.Count > 0)
                        {
                            int addPopulation = _population / havensInRange.Count;
                            havensInRange.ForEach(delegate (GeoSite s)
                            {
                                s.GetComponent<GeoHaven>().Population += addPopulation;
                            });
                        }
                        _population = 0;
                        if (Leader != null)
                        {
                            KillLeader();
                        }
                        if (AvailableRecruit != null)
                        {
                            KillRecruit();
                        }
                        {
                            foreach (GeoHavenZone zone in _zones)
                            {
                                UninitZone(zone);
                            }
                            _zones.Clear();
                            ZonesStats.UpdateZonesStats();
                            break;
                        }
                    }
            }
        }

        private void Site_InspectedChanged(GeoSite site, GeoFaction faction)
        {
            // The indicator is only switched on here; it is never hidden by this handler.
            if (site.GetInspected(site.GeoLevel.ViewerFaction))
            {
                PopulationRange.RangeIndicatorVisible = true;
                site.RefreshVisuals();
            }
        }

        /// <summary>
        /// Fires on any change of the leader's Phoenix relation; only a value of zero or below
        /// matters.
        /// </summary>
        private void PhoenixFactionDiplomacy_OnDiplomacyChanged(PartyDiplomacy.Relation relation, int oldValue, int newValue)
        {
            if (relation.Diplomacy <= 0 && AvailableRecruit != null)
            {
                // The recruit is destroyed and removed from the site.
                KillRecruit();
                Site.RefreshVisuals();
            }
        }

        /// <summary>
        /// Wires the haven into play. Site events are subscribed, and saved data from
        /// ProcessInstanceData, if any, restores the diplomacy timer and the mist repeller at its
        /// saved range. The population indicator follows whether the viewer has inspected the site.
        /// Loaded zones are initialised, stats are recomputed, and the recruit's cost is rebuilt
        /// because it is not saved. Relies on OnActorInitialized having set Site and the range
        /// components.
        /// </summary>
        public void OnActorEnteredPlay(ActorComponent actor)
        {
            Site.StateChanged += Site_StateChanged;
            Site.SiteMissionEnded += Site_MissionEnded;
            Site.InspectedChanged += Site_InspectedChanged;
            Range.RangeIndicatorVisible = false;
            if (_instanceData != null)
            {
                if (_instanceData.NextleaderDiplomacyUpdate != NextUpdate.Never)
                {
                    _leaderDiplomacyUpdateable = Site.Timing.Start(UpdateLeaderDiplomacy, _instanceData.NextleaderDiplomacyUpdate);
                }
                if (_instanceData.MistRepellerRange > EarthUnits.Zero)
                {
                    MistRepeller = new MistRepeller();
                    MistRepeller.Init(Site, HavenDef.MistRepellerRangeDef);
                    MistRepeller.MaxRange = HavenDef.MaxMistRepellerRange;
                    MistRepeller.Range.Range = _instanceData.MistRepellerRange;
                }
            }
            if (Site.GetInspected(Site.GeoLevel.ViewerFaction))
            {
                PopulationRange.RangeIndicatorVisible = true;
            }
            else
            {
                PopulationRange.RangeIndicatorVisible = false;
            }
            foreach (GeoHavenZone zone in _zones)
            {
                InitZone(zone);
            }
            ZonesStats.UpdateZonesStats();
            if (AvailableRecruit != null)
            {
                CalculateBaseRecruitCost();
            }
        }

        /// <summary>
        /// Undoes the zone links, the site event subscriptions and the timer, and shuts down the
        /// mist repeller if one exists.
        /// </summary>
        public void OnActorExitedPlay(ActorComponent actor)
        {
            foreach (GeoHavenZone zone in _zones)
            {
                UninitZone(zone);
            }
            Site.StateChanged -= Site_StateChanged;
            Site.SiteMissionEnded -= Site_MissionEnded;
            _leaderDiplomacyUpdateable?.Stop();
            _leaderDiplomacyUpdateable = null;
            MistRepeller?.Uninit();
        }

        /// <summary>
        /// Caches the sibling components that nearly every other member reads; this must run before
        /// any of them.
        /// </summary>
        public void OnActorInitialized(ActorComponent actor)
        {
            Site = GetComponent<GeoSite>();
            Range = GetComponent<GeoRangeComponent>();
            Scanner = GetComponent<GeoScanComponent>();
            PopulationRange = GetComponent<GeoPopulationRangeComponent>();
        }

        /// <summary>
        /// Chooses hidden sites to reveal to a faction. One count comes from population divided by
        /// the expand factor (3000 / 1000 gives 3 nearest sites), another from the same-owner
        /// factor, and a fixed number are random. Candidates are hidden, active, not mist
        /// generators, and alien bases only on request, searched within discoverRadius or across
        /// the whole map. Random picks come from KmToSearch with a looser filter, and the final
        /// Distinct removes overlaps between groups.
        /// </summary>
        public IEnumerable<GeoSite> GetSiteKnowledge(GeoFaction faction, EarthUnits discoverRadius, bool revealAienBases = false)
        {
            GeoFactionDef def = Site.Owner.Def;
            int nearestCount = 0;
            int sameOwnerCount = 0;
            int randomCount = 0;
            if (def.PopulationFactorExpand > 0)
            {
                nearestCount = Mathf.RoundToInt(Population / def.PopulationFactorExpand);
            }
            if (def.SameFactionPopFactor > 0)
            {
                sameOwnerCount = Mathf.RoundToInt(Population / def.SameFactionPopFactor);
            }
            if (def.RandomSitesToReveal > 0)
            {
                randomCount = def.RandomSitesToReveal;
            }
            List<GeoSite> filteredSites = new List<GeoSite>();
            if (nearestCount + sameOwnerCount + randomCount == 0)
            {
                return filteredSites;
            }
            IList<GeoSite> candidateSites = Site.GeoLevel.Map.AllSites;
            Func<GeoSite, bool> predicate = (GeoSite s) => !s.GetVisible(faction) && s.IsActiveSite && s.Type != GeoSiteType.MistGenerator && ((revealAienBases && s.Type == GeoSiteType.AlienBase) || s.Type != GeoSiteType.AlienBase);
            // A negative radius, or one at or above this constant, falls back to every site on the
            // map.
            if (discoverRadius.Value >= 0f && !(discoverRadius.Value >= 20015.088f))
            {
                candidateSites = GeoMap.GetSitesInRange(Site, discoverRadius, false, true)?.Where(predicate).ToList();
            }
            else
            {
                candidateSites = Site.GeoLevel.Map.AllSites?.Where(predicate).ToList();
            }
            IOrderedEnumerable<GeoSite> sitesByDistance = candidateSites?.OrderBy((GeoSite s) => GeoMap.Distance(s, Site));
            if (nearestCount > 0)
            {
                filteredSites.AddRange(sitesByDistance.Take(nearestCount).ToList());
            }
            if (sameOwnerCount > 0)
            {
                IEnumerable<GeoSite> sameOwnerSites = (from s in sitesByDistance
                                                    where s.Owner == Site.Owner && !s.GetVisible(faction)
                                                    select s).Take(sameOwnerCount);
                filteredSites.AddRange(sameOwnerSites);
            }
            if (randomCount > 0)
            {
                List<GeoSite> hiddenSites = GeoMap.GetSitesInRange(Site, new EarthUnits(def.KmToSearch), false, true).Where((GeoSite s) => !s.GetVisible(faction) && s.IsActiveSite && !filteredSites.Contains(s)).ToList();
                int hiddenCount = hiddenSites.Count();
                if (hiddenCount > 0)
                {
                    hiddenSites.Shuffle();
                    filteredSites.AddRange(hiddenSites.Take(Mathf.Min(hiddenCount, randomCount)));
                }
            }
            return filteredSites.Distinct();
        }

        /// <summary>
        /// Writes a readable dump of the haven's leader, recruit, population, range, zones, stock,
        /// coverage, immunity hours and zone stats to the console.
        /// </summary>
        public static void PrintHavenStats(IConsole console, GeoHaven haven)
        {
            GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
            GeoFaction viewerFaction = geoLevelController.ViewerFaction;
            console.WriteLine($"Leader: {haven.Leader?.ToString() ?? "None"}, Recruit: {haven.AvailableRecruit?.ToString() ?? "None"}, Population: {haven.Population}, Range: {haven.Range.Range}");
            console.WriteLine("Zones: " + string.Join(", ", haven.Zones));
            console.WriteLine($"Offered {haven.StockedResources}");
            console.WriteLine("Covered by: " + string.Join(", ", haven.CoveredByHavens.Select((HavenRangeEntry s) => s.Haven.Site.LocalizedSiteName)));
            console.WriteLine($"Alien attack immunity counter in hours: {haven.AlienAttackImmunityCounter}");
            haven.ZonesStats.PrintStats(console);
        }

        /// <summary>
        /// Supplies localization parameters: the default value for the key, with text binds turned
        /// into localized strings.
        /// </summary>
        public object GetValue(string key)
        {
            object objectWithKey = this.GetDefaultValue(key);
            if (objectWithKey is LocalizedTextBind)
            {
                return ((LocalizedTextBind)objectWithKey).Localize();
            }
            return objectWithKey;
        }

        public InstanceData RecordInstanceData()
        {
            InstanceData instanceData = new InstanceData();
            instanceData.Population = Population;
            // A stopped or missing timer is saved as Never, so no timer is restarted on load.
            instanceData.NextleaderDiplomacyUpdate = _leaderDiplomacyUpdateable?.NextUpdate ?? NextUpdate.Never;
            instanceData.Leader = Leader;
            instanceData.Recruit = AvailableRecruit;
            instanceData.RecruitChecked = RecruitChecked;
            instanceData.Zones = _zones.ToList();
            instanceData.MistRepellerRange = MistRepeller?.Range.Range ?? EarthUnits.Zero;
            instanceData.OfferedResources = StockedResources;
            instanceData.AlertLevel = AlertLevel;
            instanceData.AlertLevelCooldown = AlertCooldownDaysLeft;
            instanceData.EnvironmentTag = HavenEnvironmentTag;
            instanceData.AlienAttackImmunityCounter = AlienAttackImmunityCounter;
            return instanceData;
        }

        /// <summary>
        /// Restores saved state. A missing environment tag falls back to the owner's plot mission
        /// tag. Population goes through its setter, so stats and range are recomputed and a saved
        /// zero destroys the site. Loaded zones are appended without links; OnActorEnteredPlay
        /// wires them up from the data kept here.
        /// </summary>
        public void ProcessInstanceData(InstanceData data)
        {
            if (data.EnvironmentTag == null)
            {
                data.EnvironmentTag = GetComponent<GeoSite>().Owner.Def.PlotMissionTagDef;
            }
            Population = data.Population;
            Leader = data.Leader;
            AvailableRecruit = data.Recruit;
            RecruitChecked = data.RecruitChecked;
            // Adds onto whatever the stock already holds rather than replacing it.
            StockedResources.AddRange(data.OfferedResources);
            AlertLevel = data.AlertLevel;
            AlertCooldownDaysLeft = data.AlertLevelCooldown;
            HavenEnvironmentTag = data.EnvironmentTag;
            AlienAttackImmunityCounter = data.AlienAttackImmunityCounter;
            if (data.Zones != null)
            {
                _zones.AddRange(data.Zones);
            }
            _instanceData = data;
        }

        /// <summary>
        /// Debug command: picks the first zone def whose name starts with the given text, ignoring
        /// case, checks CanBuildZone, and builds it instantly with its constructed event.
        /// </summary>
        [ConsoleCommand(Command = "geo_zone_add", Description = "Add zone to haven")]
        public static void AddZone(IConsole console, string zoneDef)
        {
            GeoSite geoSite = GeoSite.SelectSiteUnderCursor();
            GeoHaven haven = geoSite.GetComponent<GeoHaven>();
            if (haven == null)
            {
                console.WriteLine("Site " + geoSite.LocalizedSiteName + " is not a haven!");
                return;
            }
            GeoHavenZoneDef geoHavenZoneDef = GameUtl.GameComponent<DefRepository>().GetAllDefs<GeoHavenZoneDef>().FirstOrDefault((GeoHavenZoneDef d) => d.name.ToLower().StartsWith(zoneDef, StringComparison.OrdinalIgnoreCase));
            if (geoHavenZoneDef == null)
            {
                throw new ConsoleCommandException("HavenZoneDef '" + zoneDef + "' not found!");
            }
            if (!haven.CanBuildZone(geoHavenZoneDef))
            {
                throw new ConsoleCommandException("Haven cannot build zone '" + zoneDef + "'!");
            }
            haven.BuildZone(geoHavenZoneDef, instantBuild: true);
            console.WriteLine($"Added zone {geoHavenZoneDef} to haven {geoSite.LocalizedSiteName}");
        }

        /// <summary>
        /// Debug command: sets the population through the setter, so zero destroys the site under
        /// the cursor.
        /// </summary>
        [ConsoleCommand(Command = "population_set", Description = "Set haven's population")]
        public static void SetPopulation(IConsole console, int population)
        {
            GeoSite geoSite = GeoSite.SelectSiteUnderCursor();
            GeoHaven haven = geoSite.GetComponent<GeoHaven>();
            if (haven == null)
            {
                console.WriteLine("Site " + geoSite.LocalizedSiteName + " is not a haven!");
            }
            else
            {
                haven.Population = population;
            }
        }

        /// <summary>
        /// Debug command: the optional class is matched against SpawnCommand ignoring case, and an
        /// unknown class throws before any site is touched.
        /// </summary>
        [ConsoleCommand(Command = "spawn_recruit", Description = "Spawn recruit to haven. Optional parameter is class type( PX_Assault, NJ_Armadillo, etc.)")]
        public static void SpawnHavenRecruit(IConsole console, params string[] param)
        {
            string classCommand = param.FirstOrDefault();
            CharacterClassDef characterClassDef = null;
            if (!string.IsNullOrWhiteSpace(classCommand))
            {
                characterClassDef = GameUtl.GameComponent<DefRepository>().GetAllDefs<CharacterClassDef>().FirstOrDefault((CharacterClassDef p) => p.SpawnCommand.ToLower() == classCommand.ToLower());
                if (characterClassDef == null)
                {
                    throw new Exception("Cannot find CharacterClassDef " + classCommand);
                }
            }
            GeoSite geoSite = GeoSite.SelectSiteUnderCursor();
            GeoHaven haven = geoSite.GetComponent<GeoHaven>();
            if (haven == null)
            {
                console.WriteLine("Site " + geoSite.LocalizedSiteName + " is not a haven!");
            }
            else
            {
                haven.SpawnNewRecruit(characterClassDef);
            }
        }

        /// <summary>
        /// Debug command: finds the first faction whose units carry the class's tag and spawns that
        /// class at its first haven. The recruit is detached and given to the viewer faction at no
        /// cost, placed with the viewer's first vehicle.
        /// </summary>
        [ConsoleCommand(Command = "give_recurit", Description = "Give soldier as it was recruited from haven")]
        public static void GiveRecruit(IConsole console, string classDef)
        {
            GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
            GameUtl.GameComponent<DefRepository>();
            CharacterClassDef classType = GameUtl.GameComponent<DefRepository>().GetAllDefs<CharacterClassDef>().FirstOrDefault((CharacterClassDef p) => p.SpawnCommand.ToLower() == classDef.ToLower());
            if (classType == null)
            {
                throw new Exception("Cannot find CharacterClassDef " + classDef);
            }
            GeoFaction geoFaction = geoLevelController.Factions.FirstOrDefault((GeoFaction f) => f.Def.Units.Any((GeoFactionDef.CharacterSpawnData u) => classType.GetGameTags().Contains(u.ClassTag)));
            if (geoFaction == null)
            {
                throw new Exception("Cannot find faction with recruitable units " + classDef);
            }
            GeoHaven haven = geoFaction.Sites.FirstOrDefault((GeoSite s) => s.Type == GeoSiteType.Haven)?.GetComponent<GeoHaven>();
            if (haven == null)
            {
                console.WriteLine($"Faction {geoFaction} does not have a haven!");
                return;
            }
            haven.SpawnNewRecruit(classType);
            GeoCharacter availableRecruit = haven.AvailableRecruit;
            haven.RemoveRecruit();
            GeoFactionReward geoFactionReward = new GeoFactionReward
            {
                Reason = "Cheat",
                Units = { availableRecruit }
            };
            geoFactionReward.Apply(geoLevelController.ViewerFaction, haven.Site, geoLevelController.ViewerFaction.Vehicles.FirstOrDefault());
        }

        /// <summary>
        /// Debug command: prints the alert level and the remaining cooldown days for the haven
        /// under the cursor.
        /// </summary>
        [ConsoleCommand(Command = "geo_get_haven_alert", Description = "Get the alert status of a haven")]
        public static void GetHavenAlertLevel(IConsole console)
        {
            GeoSite geoSite = GeoSite.SelectSiteUnderCursor();
            GeoHaven haven = geoSite.GetComponent<GeoHaven>();
            if (haven == null)
            {
                console.WriteLine("Site " + geoSite.LocalizedSiteName + " is not a haven!");
            }
            else
            {
                console.WriteLine($"Site {geoSite.LocalizedSiteName} has Alert Level: {haven.AlertLevel} scheduled to decrease in {haven.AlertCooldownDaysLeft} days");
            }
        }

        /// <summary>
        /// Debug command: applies the same one-step raise and cooldown restart as a finished
        /// mission.
        /// </summary>
        [ConsoleCommand(Command = "geo_inc_haven_alert", Description = "Increase haven's alertness")]
        public static void IncreaseHavenAlertLevel(IConsole console)
        {
            GeoSite geoSite = GeoSite.SelectSiteUnderCursor();
            GeoHaven haven = geoSite.GetComponent<GeoHaven>();
            if (haven == null)
            {
                console.WriteLine("Site " + geoSite.LocalizedSiteName + " is not a haven!");
            }
            else
            {
                haven.IncreaseAlertness();
            }
        }

        /// <summary>
        /// Debug command: applies the same one-step drop that the daily cooldown triggers.
        /// </summary>
        [ConsoleCommand(Command = "geo_dec_haven_alert", Description = "Decrease haven's alertness")]
        public static void DecreaseHavenAlertLevel(IConsole console)
        {
            GeoSite geoSite = GeoSite.SelectSiteUnderCursor();
            GeoHaven haven = geoSite.GetComponent<GeoHaven>();
            if (haven == null)
            {
                console.WriteLine("Site " + geoSite.LocalizedSiteName + " is not a haven!");
            }
            else
            {
                haven.DecreaseAlertness();
            }
        }
    }
}
