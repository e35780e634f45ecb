/*
 * Models another faction's attack on a haven as a geoscape mission that updates every hour and can
 * be settled by an abstract simulation or by a tactical battle the player fights. The constructor
 * sets the attacker and defender deployment strengths and picks the zone under attack. After an
 * optional preparation wait, each hourly update runs SimulateBattle, which damages that zone,
 * trades losses between the two deployments and kills civilians until one side reaches zero.
 * PrepareTacticalGame builds a battle from the same state, and ApplyMissionResults feeds its
 * outcome back before checking again whether the mission has ended. When it ends,
 * UpdateGeoscapeMissionState destroys the site or resets alien immunity and changes diplomacy; the
 * InstanceData property carries all of this state through saves.
 */
using Base;
using Base.Defs;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.GameConsole;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using Base.Core;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.Entities
{
    [SerializeType]
    public class GeoHavenDefenseMission : 
        GeoUpdateableMission, 
        Base.Localization.ILocalizationParamHandler,
        Base.Utils.IInterpolatableObject
    {
        /// <summary>
        /// Holds the zone's def, not the zone itself. AttackedZone looks it up in Haven.Zones on
        /// each read, so the caller gets the haven's current instance of that zone.
        /// </summary>
        private GeoHavenZoneDef _attackedZoneDef;

        /// <summary>
        /// Seed handed to PrepareLevel for the tactical map. It is rolled in the constructor and
        /// rolled again after each tactical result that does not end the mission, so a new attempt
        /// gets a different level.
        /// </summary>
        public int MissionSeed;

        /// <summary>
        /// Every site that contributed attackers, kept unfiltered. AttackingSites returns only the
        /// functioning ones, while a defender victory reveals this whole list.
        /// </summary>
        private IList<GeoSite> _attackingSites;

        /// <summary>
        /// Share of the intruder deployment held back as tactical reinforcements;
        /// PrepareTacticalGame applies it together with the minimal enemy deployment rule.
        /// </summary>
        private float _deploymentReinforcementPart;

        /// <summary>
        /// Passed to AddIntruders along with the reinforcement count when the tactical mission is
        /// built.
        /// </summary>
        private int _deploymentTurns;

        /// <summary>
        /// Attacker share of the combined strength. For example, 300 attackers against 100
        /// defenders gives 300 / 400 = 0.75.
        /// </summary>
        public override float MissionProgress
            => (float)AttackerDeployment / (AttackerDeployment + DefenderDeployment);

        public GeoHaven Haven
            => Site.GetComponent<GeoHaven>();

        public GeoHavenZone AttackedZone
        {
            get
            {
                // First throws when no zone carries the stored def. SimulateBattle therefore
                // checks with FirstOrDefault and picks a new zone before it reads this property.
                return Haven.Zones.First(z => z.Def == _attackedZoneDef);
            }
            set
            {
                _attackedZoneDef = value.Def;
            }
        }

        /// <summary>
        /// Read from the def of whichever zone is currently targeted, so it changes when
        /// PickRandomAttackZone picks a different zone.
        /// </summary>
        public HavenDefenseObjectiveType ObjectiveType => _attackedZoneDef.HavenDefenseObjective;

        public GeoscapeMissionStatus Status { get; private set; }

        public int AttackerDeployment { get; private set; }

        /// <summary>
        /// Integer division by 100; for example, 250 deployment gives 2 points.
        /// </summary>
        public int FriendlyAttackerDeploymentPoints => AttackerDeployment / 100;

        public int DefenderDeployment { get; private set; }

        public int FriendlyDefenderDeploymentPoints => DefenderDeployment / 100;

        public string AttackerName => Site.GeoLevel.GetFaction(AttackerFaction).Name.Localize();

        public HavenDefenceMissionTypeDef MissionTypeDef => (HavenDefenceMissionTypeDef)MissionDef;

        public IEnumerable<GeoSite> AttackingSites
            => _attackingSites.Where(s => s.State == GeoSiteState.Functioning);

        /// <summary>
        /// Serialization goes through this property: the getter captures the state in
        /// RecordInstanceData and the setter restores it in ProcessInstanceData. A field that must
        /// survive a save has to be added to both methods.
        /// </summary>
        [SerializeMember]
        public GeoHavenDefenseMissionInstanceData InstanceData
        {
            get
            {
                return RecordInstanceData();
            }
            set
            {
                ProcessInstanceData(value);
            }
        }

        /// <summary>
        /// Attacker share of the combined deployment. It starts at 1 and is recomputed after each
        /// simulated round, and becomes 0 when both sides are gone.
        /// </summary>
        private float _tacticalRewardThreatMod = 1;

        /// <summary>
        /// One simulation step. The preparation countdown and the battle rounds both advance by
        /// this hour.
        /// </summary>
        private static readonly TimeUnit UpdateInterval = TimeUnit.FromMinutes(60);
        /// <summary>
        /// Remaining preparation time before simulated fighting starts. OnStartMissionUpdate sets
        /// it and OnUpdateMission counts it down.
        /// </summary>
        private TimeUnit _waitTime = TimeUnit.Zero;

        /// <summary>
        /// The base constructor has to run first, because Haven goes through Site, and both the
        /// defense calculation and the zone choice below read Haven.
        /// </summary>
        public GeoHavenDefenseMission(HavenDefenceMissionTypeDef missionTypeDef, GeoSite site, HavenAttacker attacker, GeoHavenZone attackZone = null) :
            base(missionTypeDef, site, attacker.Faction.Def.PPFactionDef)
        {
            // Defender strength is the haven's total zone output scaled by the owner's defense
            // modifier.
            DefenderDeployment = GetDefenseDeployment(Haven);

            float havenDefenceMod = 1.0f;
            // The owner's attacker-strength modifier applies only when it is not 1, the haven sits
            // inside a mist repeller and the attacker is not Synedrion. With a modifier of 0.5, an
            // attacker deployment of 400 becomes 200; in every other case the attacker keeps full
            // strength.
            if ((site.Owner.FactionStatModifiers?.HavenAttackerStrengthModifier ?? 1f) != 1f)
            {
                var sharedData = GameUtl.GameComponent<SharedData>();
                if (site.IsInMistRepeller && attacker.Faction.Def.PPFactionDef != sharedData.SynedrionFactionDef)
                {
                    havenDefenceMod = site.Owner.FactionStatModifiers.HavenAttackerStrengthModifier;
                }
            }
            AttackerDeployment = (int)(attacker.Deployment * havenDefenceMod);

            // A null participant list becomes an empty array, so later reads of _attackingSites
            // never see null.
            _attackingSites = (IList<GeoSite>)attacker.ParticipatingSites?.ToList() ?? new GeoSite[0];
            _deploymentReinforcementPart = attacker.ReinforcementDeploymentPart;
            _deploymentTurns = attacker.ReinforcementTurns;

            if (attackZone != null)
            {
                AttackedZone = attackZone;
                // Rejects a zone whose def is not among this haven's zones.
                if (!Haven.Zones.Contains(AttackedZone))
                {
                    throw new Exception($"Haven '{Site.LocalizedSiteName}' does not have zone {attackZone.Def} to be attacked!");
                }
            }
            else
            {
                PickRandomAttackZone();
            }

            // Only computes the ratio when the total is positive; with both sides at 0 the
            // modifier keeps its starting value of 1.
            if (AttackerDeployment + DefenderDeployment > 0)
            {
                _tacticalRewardThreatMod = (float)AttackerDeployment / (AttackerDeployment + DefenderDeployment);
            }
            // Uses the integer overload of Random.Range, whose upper bound is exclusive, so
            // int.MaxValue itself is never drawn.
            MissionSeed = UnityEngine.Random.Range(-2147483647, int.MaxValue);
        }
        public override DifficultyThreatLevel GetMissionThreatLevel(
            TacMissionTypeDef missionTypeDef)
        {
            // Thresholds apply to the attacker/defender ratio: up to 0.5 is Low, up to 2 is
            // Medium, and above that is High. For example, 300 attackers against 200 defenders
            // gives 1.5, which is Medium.
            float attackerRatio = (float)AttackerDeployment / DefenderDeployment;
            if (attackerRatio <= 0.5f)
                return DifficultyThreatLevel.Low;
            if (attackerRatio <= 2.0f)
                return DifficultyThreatLevel.Medium;
            return DifficultyThreatLevel.High;
        }

        private void PickRandomAttackZone()
        {
            // Only zones with a haven defense objective can be targeted.
            var usefullZones = Haven.Zones.Where(z => z.Def.HavenDefenseObjective != HavenDefenseObjectiveType.None);
            // When any candidate still has health, the pick is weighted by zone health, so a zone
            // at 0 health gets no weight. Only when every candidate is at 0 does the pick become
            // plain random.
            if (usefullZones.Any(z => z.Health > 0))
            {
                //pick any of the available zones, bias towards zones with more health
                AttackedZone = UnityUtil.WeightedRandomElement(usefullZones.ToArray(), z => z.Health);
            }
            else
            {
                if (usefullZones.Count() == 0)
                {
                    Debugger.Break();
                }
                AttackedZone = UnityUtil.GetRandomElement(usefullZones.ToArray());
            }
        }

        /// <summary>
        /// Bare constructor for deserialization; the InstanceData setter fills in all mission state
        /// afterwards.
        /// </summary>
        private GeoHavenDefenseMission(HavenDefenceMissionTypeDef missionDef,
            GeoSite site, PPFactionDef factionDef)
            : base(missionDef, site, factionDef)
        {
        }

        [SerializeCustomCreate]
        public static GeoHavenDefenseMission DeserializeCustomCreate(
          SerializedObjectData serObj)
        {
            // Passes nulls to the base constructor; Site and the other fields are set later by
            // ProcessInstanceData.
            return new GeoHavenDefenseMission(null, null, null);
        }

        /// <summary>
        /// Captures the fields that ProcessInstanceData restores one by one. The wait time is
        /// stored as hours and rebuilt with TimeUnit.FromHours.
        /// </summary>
        private GeoHavenDefenseMissionInstanceData RecordInstanceData()
        {
            return new GeoHavenDefenseMissionInstanceData
            {
                MissionSite = Site,
                Status = Status,
                AttackerDeployment = AttackerDeployment,
                DefenderDeployment = DefenderDeployment,
                AttackingSites = _attackingSites.ToList(),
                TacticalRewardThreatMod = _tacticalRewardThreatMod,
                DeploymentReinforcementPart = _deploymentReinforcementPart,
                DeploymentTurns = _deploymentTurns,
                ObjectiveType = ObjectiveType,
                AttackedZoneDef = _attackedZoneDef,
                WaitTimeLeft = _waitTime.TimeSpan.Hours,
                MissionSeed = MissionSeed
            };
        }

        /// <summary>
        /// Mirrors RecordInstanceData. It also assigns Site, which the deserialization constructor
        /// left unset, and copies the attacking sites into a new list.
        /// </summary>
        private void ProcessInstanceData(
          GeoHavenDefenseMissionInstanceData hdId)
        {
            Site = hdId.MissionSite;
            Status = hdId.Status;
            AttackerDeployment = hdId.AttackerDeployment;
            DefenderDeployment = hdId.DefenderDeployment;
            _attackingSites = hdId.AttackingSites.ToList();
            _tacticalRewardThreatMod = hdId.TacticalRewardThreatMod;
            _deploymentReinforcementPart = hdId.DeploymentReinforcementPart;
            _deploymentTurns = hdId.DeploymentTurns;
            _attackedZoneDef = hdId.AttackedZoneDef;
            _waitTime = TimeUnit.FromHours(hdId.WaitTimeLeft);
            MissionSeed = hdId.MissionSeed;
        }
        /// <summary>
        /// For example, a total output of 500 with a defense modifier of 1.2 gives 600. When the
        /// faction has no stat modifiers, the multiplier is 1.
        /// </summary>
        private int GetDefenseDeployment(GeoHaven haven)
            => (int)(haven.ZonesStats.GetTotalHavenOutput().Deployment *
                (haven.Site.Owner.FactionStatModifiers?.HavenDefenseModifier ?? 1.0f));

        public override GeoFaction GetEnemyFaction()
            => Site.GeoLevel.GetFaction(AttackerFaction);

        /// <summary>
        /// Starts from the owner's HavenDefenseWonReward and scales it by threat-level multipliers;
        /// a missing threat-level def leaves each multiplier at 1. A neutral owner gives no faction
        /// diplomacy change, only the leader change.
        /// </summary>
        public override MissionRewardDescription GetPotentialReward()
        {
            MissionRewardDescription reward = new MissionRewardDescription();
            GeoLevelController level = Site.GeoLevel;
            var tlDef = level.DynamicDifficultySystem.GetThreatLevelDef(this.ThreatLevel);
            float factionMod = 1 + (tlDef?.HavenDefenseWonFactionDiplomacyMod ?? 0.0f);
            float leaderMod = 1 + (tlDef?.HavenDefenseWonLeaderDiplomacyMod ?? 0.0f);
            GeoMissionRewardData wonReward = this.Site.Owner.Def.HavenDefenseWonReward;
            if (!Site.Owner.IsNeutralFaction)
            {
                int factionDiplomacyChange = Mathf.RoundToInt(wonReward.FactionDiplomacyValue * factionMod);
                reward.AddDiplomacyChange(Site.Owner, level.ViewerFaction, factionDiplomacyChange);
            }
            int leaderDiplomacyChange = Mathf.RoundToInt(wonReward.LeaderDiplomacyValue * leaderMod);
            reward.AddDiplomacyChange(Haven.Leader, level.ViewerFaction, leaderDiplomacyChange);
            reward.AddSecondaryDiplomacy();
            var resourceReward = new ResourcePack(wonReward.Resources, true);
            // Adds every zone's won-resource entries with AddUnique, then scales the whole pack
            // once by GetResourceRewardMod.
            foreach (var zone in this.Haven.Zones)
            {
                zone.Def.HavenDefenseWonResourceReward.ForEach(r => resourceReward.AddUnique(r));
            }
            resourceReward *= GetResourceRewardMod();
            reward.Resources = resourceReward;
            return reward;
        }

        /// <summary>
        /// For example, a HavenDefenseWonResourceMod of 0.25 gives a multiplier of 1.25; a missing
        /// threat-level def gives 1.
        /// </summary>
        private float GetResourceRewardMod()
        {
            GeoLevelController level = this.Site.GeoLevel;
            var tlDef = level.DynamicDifficultySystem.GetThreatLevelDef(this.ThreatLevel);
            return 1 + (tlDef?.HavenDefenseWonResourceMod ?? 0.0f);
        }

        /// <summary>
        /// Prep time comes from the viewer faction's stat modifiers and is zero when those are
        /// absent.
        /// </summary>
        protected override NextUpdate OnStartMissionUpdate()
        {
            Status = GeoscapeMissionStatus.InProgress;
            _waitTime = Site.GeoLevel.ViewerFaction.FactionStatModifiers?.HavenDefensePrepTime ?? TimeUnit.Zero;
            return NextUpdate.After(UpdateInterval);
        }

        protected override NextUpdate OnUpdateMission(Timing timing)
        {
            // The countdown drops before the check. With 3 hours of prep, the first two updates
            // leave 2 and 1 hours and keep waiting, and the third reaches 0 and fights, 3 hours
            // after the start. With zero prep, the first update fights after 1 hour.
            _waitTime -= UpdateInterval;
            if (_waitTime > TimeUnit.Zero)
            {
                return NextUpdate.After(UpdateInterval);
            }
            bool missionEnded = UpdateGeoscapeMissionState();
            if (AttackerDeployment + DefenderDeployment > 0)
            {
                _tacticalRewardThreatMod = (float)AttackerDeployment / (AttackerDeployment + DefenderDeployment);
            }
            else
            {
                _tacticalRewardThreatMod = 0;
            }
            // Once a winner is decided, returning Never stops further updates.
            return missionEnded ? NextUpdate.Never : NextUpdate.After(UpdateInterval);
        }

        /// <summary>
        /// A mission stopped while still in progress is marked Terminated; a status that already
        /// names a winner is kept.
        /// </summary>
        protected override void OnEndMissionUpdate()
        {
            if (Status == GeoscapeMissionStatus.InProgress)
            {
                Status = GeoscapeMissionStatus.Terminated;
            }
        }

        /// <summary>
        /// Runs one round of the abstract battle and returns true when the mission is over. A
        /// status other than InProgress returns true at once without fighting.
        /// </summary>
        private bool SimulateBattle()
        {
            if (Status != GeoscapeMissionStatus.InProgress)
            {
                return true;
            }
            if (DefenderDeployment > 0 && AttackerDeployment > 0)
            {
                // Zone damage is the attacker's share of BattleZoneDamageRage, computed in integer
                // math with the multiplication first. For example, 300 attackers against 100
                // defenders with a value of 40 gives 300 × 40 / 400 = 30.
                int attackerDeployment = (this.AttackerDeployment * this.MissionTypeDef.BattleZoneDamageRage) / (this.AttackerDeployment + this.DefenderDeployment);

                // When the stored zone def no longer matches any haven zone, a new target is
                // picked before ApplyZoneDamage reads AttackedZone.
                var target = Haven.Zones.FirstOrDefault(z => z.Def == _attackedZoneDef);
                if (target == null)
                {
                    //if the zone is Destroyed, attack another one at random
                    PickRandomAttackZone();
                }
                this.ApplyZoneDamage(attackerDeployment);

                //add a 10% randomness
                float attackerRealDeployment = UnityEngine.Random.Range(0.9f, 1.1f) * this.AttackerDeployment;
                float defenderRealDeployment = UnityEngine.Random.Range(0.9f, 1.1f) * this.DefenderDeployment;
                float bigDeployment = UnityEngine.Mathf.Max(attackerRealDeployment, defenderRealDeployment);
                float lowerDeployment = UnityEngine.Mathf.Min(attackerRealDeployment, defenderRealDeployment);

                // Equal sides give a modifier of 1 and a threefold gap gives about 1 + ln 3 ≈ 2.1,
                // so the modifier grows slowly as the sides drift apart.
                var deploymentModifier = 1 + UnityEngine.Mathf.Log(bigDeployment / lowerDeployment);

                float defDeploymentLossInfo = 0.0f, attDeploymentLossInfo = 0.0f;
                // The branch compares the deployments before randomness. The weaker side, or the
                // attacker on a tie, has its loss multiplied by the modifier and the other side's
                // loss divided by it. For example, 100 attackers against 300 defenders with scale
                // 0.1 and no noise: attacker loss is 100 × 0.1 × 2.1 ≈ 21, and defender loss is
                // 300 × 0.1 / 2.1 ≈ 14.
                if (this.AttackerDeployment <= this.DefenderDeployment)
                {
                    attDeploymentLossInfo = attackerRealDeployment * this.MissionTypeDef.DeploymentDamageScale * deploymentModifier;
                    defDeploymentLossInfo = defenderRealDeployment * this.MissionTypeDef.DeploymentDamageScale / deploymentModifier;
                }
                else
                {
                    attDeploymentLossInfo = attackerRealDeployment * this.MissionTypeDef.DeploymentDamageScale / deploymentModifier;
                    defDeploymentLossInfo = defenderRealDeployment * this.MissionTypeDef.DeploymentDamageScale * deploymentModifier;
                }
                if (defDeploymentLossInfo > 0.0)
                {
                    int rawDefenderLoss = (int)defDeploymentLossInfo;
                    // Loss is capped at the deployment that remains, so it never goes negative.
                    int deploymentLoss = Math.Min(rawDefenderLoss, this.DefenderDeployment);
                    this.DefenderDeployment -= deploymentLoss;
                    // Civilian deaths follow defender losses; for example, a loss of 14 with a
                    // scale of 2 kills 28, capped at the population. Emptying the population sets
                    // the defense to zero, which hands the win to the attackers below.
                    int civilianDeaths = (int)Math.Min(deploymentLoss * this.MissionTypeDef.CiviliansCasualtiesScale, this.Haven.Population);
                    this.Haven.Population -= civilianDeaths;
                    if (this.Haven.Population == 0)
                        this.DefenderDeployment = 0;
                }
                if (attDeploymentLossInfo > 0.0)
                {
                    int rawAttackerLoss = (int)attDeploymentLossInfo;
                    int deploymentLoss = (int)Math.Min((float)rawAttackerLoss, (float)this.AttackerDeployment);
                    this.AttackerDeployment -= deploymentLoss;
                }
            }
            // A remnant below MinimalMissionDeployment counts as zero, so the checks below can end
            // the mission.
            if (AttackerDeployment < MissionTypeDef.MinimalMissionDeployment)
            {
                AttackerDeployment = 0;
            }
            if (DefenderDeployment < MissionTypeDef.MinimalMissionDeployment)
            {
                DefenderDeployment = 0;
            }
            // Defenders are checked first, so when both sides reach zero in the same round, the
            // attackers win.
            if (DefenderDeployment == 0)
            {
                Status = GeoscapeMissionStatus.AttackersWon;
            }
            else if (AttackerDeployment == 0)
            {
                Status = GeoscapeMissionStatus.DefendersWon;
            }
            return Status != GeoscapeMissionStatus.InProgress;
        }

        /// <summary>
        /// Caps the damage so the zone cannot fall below 10% of its max health this way. For
        /// example, health 50 with max 200 allows at most 50 − 20 = 30. A zone already at or below
        /// 10% takes nothing, and a negative request is ignored.
        /// </summary>
        private void ApplyZoneDamage(int zoneDamage)
        {
            zoneDamage = UnityEngine.Mathf.Min((int)((float)AttackedZone.Health - (float)AttackedZone.Health.Max * 0.1f), zoneDamage);
            if (zoneDamage > 0)
            {
                AttackedZone.AddDamage(zoneDamage);
            }
        }

        /// <summary>
        /// Runs a simulation round and applies the end effects. When called after a tactical
        /// result, a mission still in progress with both sides above zero also fights one simulated
        /// round here.
        /// </summary>
        private bool UpdateGeoscapeMissionState()
        {
            bool missionEnded = SimulateBattle();
            if (missionEnded)
            {
                switch (Status)
                {
                    case GeoscapeMissionStatus.AttackersWon:
                        {
                            // Diplomacy changes only if the Phoenix faction had inspected the site
                            // and the owner's def has UpdateDiplomacyWithFactions set.
                            Site.DestroySite();
                            GeoLevelController level = Site.GeoLevel;
                            if (Site.GetInspected(level.PhoenixFaction) && this.Site.Owner.Def.UpdateDiplomacyWithFactions)
                            {
                                // For an alien attacker, the owner's diplomacy toward Phoenix
                                // shifts by the alien def's value. For any other attacker, the
                                // owner's diplomacy toward that attacker shifts, and the attacker
                                // spreads a secondary attitude change.
                                if (AttackerFaction == level.AlienFaction.Def.PPFactionDef)
                                {
                                    int diplomacyChange = level.AlienFaction.Diplomacy.Def.AlienDestroysFactionDiplomacyChange;
                                    this.Site.Owner.Diplomacy.ModifyDiplomacy(level.PhoenixFaction, diplomacyChange);
                                }
                                else
                                {
                                    GeoFaction attacker = level.GetFaction(AttackerFaction);
                                    int diplomacyChange = attacker.Diplomacy.Def.FactionDestorysOtherFactionHavenDiplomacyChange;
                                    this.Site.Owner.Diplomacy.ModifyDiplomacy(attacker, diplomacyChange);
                                    attacker.Diplomacy.ApplySecondaryFactionAttitudeChange(Site.Owner, diplomacyChange);
                                }
                            }
                            // An alien win also raises the alien SDI by the per-difficulty amount
                            // for a destroyed haven.
                            if (level.GetFaction(AttackerFaction) == level.AlienFaction)
                            {
                                level.AlienFaction.SDI += level.AlienFaction.FactionDef.GetSDIPerDestroyedHaven_PerDifficulty(level);
                            }
                            break;
                        }
                    case GeoscapeMissionStatus.DefendersWon:
                        {
                            GeoLevelController level = Site.GeoLevel;
                            // A repelled alien attack resets the haven's alien attack immunity
                            // counter.
                            if (AttackerFaction == level.AlienFaction.Def.PPFactionDef)
                            {
                                this.Haven.ResetAlienAttackImmunityCounter();
                            }
                            break;
                        }
                }

                // Runs after the status-specific effects, for either winner.
                TriggerMissionEnd();
            }
            return missionEnded;
        }

        public override void PrintStats(IConsole console)
        {
            console.WriteLine($"Type: Haven Defense {ObjectiveType} at {_attackedZoneDef}, Attackers: {AttackerDeployment}, Defenders: {DefenderDeployment}, Status: {Status}, Attacking sites: {_attackingSites.Count()}");
        }

        /// <summary>
        /// A defeated attacker faction sets the attacker deployment to zero. The zone is then
        /// damaged down toward the battle's structural integrity, and the end state is checked
        /// again. If the mission continues, a new seed is drawn so the next tactical attempt uses a
        /// different map.
        /// </summary>
        protected override void ApplyMissionResults(TacMissionResult result,
            GeoSquad squad)
        {
            base.ApplyMissionResults(result, squad);
            FactionResult attackerResult = result.GetResultByFacionDef(AttackerFaction);
            if (attackerResult.State == TacFactionState.Defeated)
            {
                AttackerDeployment = 0;
            }
            var integrity = GetTotalStructuralTargetsIntegrity(result);
            var zone = AttackedZone;
            // For example, health 180, max 200 and integrity 0.6 give 180 − 120 = 60 damage before
            // the 10% floor in ApplyZoneDamage. An integrity above the zone's current health
            // fraction gives negative damage, which is ignored.
            int zoneDamage = Mathf.RoundToInt(zone.Health - (float)zone.Health.Max * integrity);
            ApplyZoneDamage(zoneDamage);
            if (UpdateGeoscapeMissionState())
            {
                EndUpdating();
            }
            else
            {
                MissionSeed = UnityEngine.Random.Range(-2147483647, int.MaxValue);
            }
        }

        protected override PlayTacticalGameLevelResult PrepareTacticalGame(
            GeoSite site, GeoSquad squad)
        {
            GeoLevelController level = site.GeoLevel;

            var missionData = new TacMissionData
            {
                MissionType = this.MissionTypeDef,
                MissionParticipants = new List<TacMissionFactionData>(),
                StructuralTargetsIntegrity = 1f
            };

            // Refreshes the threat level from the current deployments before the mission is built.
            this.ThreatLevel = GetMissionThreatLevel(MissionTypeDef);

            int intruderDeployment = CalculateDeployment();

            missionData.AddPlayer(level.ViewerFactionDef.PPFactionDef, squad.Units.Select(p => p.CreateDeployData()));

            // For example, a deployment of 20 with a part of 0.3 gives 6 reinforcements. If 20 − 6
            // falls below a MinimalEnemyDeployment of 16, reinforcements drop to 4 so that 16
            // deploy at the start. A deployment below the minimum gets 0 reinforcements.
            var intruderReinforcements = Mathf.RoundToInt(intruderDeployment * this._deploymentReinforcementPart);
            if (intruderDeployment - intruderReinforcements < MissionTypeDef.MinimalEnemyDeployment)
            {
                intruderReinforcements = Math.Max(0, intruderDeployment - MissionTypeDef.MinimalEnemyDeployment);
            }

            var faction = level.GetFaction(this.AttackerFaction);
            List<GeoTacUnit> deplyed = faction.GetDeploymentForMission(this, intruderDeployment);
            this.IgnoreDeployment(deplyed);
            List<ActorDeployData> intruders = new List<ActorDeployData>();
            // Alien attackers have their deploy data built by DistributeActorDeploymentWeight;
            // other factions get one CreateDeployData per chosen unit.
            if (AttackerFaction == level.AlienFaction.FactionDef.PPFactionDef)
            {
                intruders = GeoAlienFaction.DistributeActorDeploymentWeight(deplyed);
            }
            else
            {
                intruders = deplyed.Select(s => s.CreateDeployData()).ToList();
            }

            missionData.AddIntruders(AttackerFaction, intruders, intruderDeployment, intruderReinforcements, _deploymentTurns);
            // The map plot is chosen from the attacked zone's plot tags plus the haven's
            // environment tag.
            List<MissionTagDef> questTags = AttackedZone.Def.PlotZoneTags.ToList();
            questTags.Add(Haven.HavenEnvironmentTag);
            // ProtectCivilians adds generated civilians as owner-faction residents;
            // ProtectKeyStructure adds the owner faction with no actors. Any other objective adds
            // no residents.
            switch (ObjectiveType)
            {
                case HavenDefenseObjectiveType.ProtectCivilians:
                    missionData.AddResidents(Site.Owner.Def.PPFactionDef, GenerateCivilianDeployment(), 100);
                    break;
                case HavenDefenseObjectiveType.ProtectKeyStructure:
                    missionData.AddResidents(Site.Owner.Def.PPFactionDef, new ActorDeployData[0], 0);
                    break;
            }

            MapPlotDef plot = GetPlotForMission(missionData,
                level.AvailablePlots, site.RandomSeed, questTags);

            AddCratesToMissionData(missionData, MissionTypeDef.CratesData, plot, MissionTypeDef.AllowResourceCrateDeployment);

            LevelSceneBinding levelSceneBinding = PrepareLevel(
                missionData, plot, (UnityDateTime)site.LocalTime.DateTime, MissionSeed);
            SetMissionLevelCinematic(levelSceneBinding, squad);

            return new PlayTacticalGameLevelResult
            {
                LevelSceneBinding = levelSceneBinding
            };
        }

        /// <summary>
        /// The number of civilians comes from CiviliansToDeplopy.RandomValue(). Each civilian gets
        /// a random identity from the owner faction, the owner's extra unit tags plus the
        /// identity's tags, and the civilian character def's template. Each is flagged as a unique
        /// initial-only actor that costs nothing and cannot fail to spawn.
        /// </summary>
        private ActorDeployData[] GenerateCivilianDeployment()
        {
            List<GameTagDef> recontags = new List<GameTagDef>(Site.Owner.Def.UnitsAdditionalTags);
            var civs = new ActorDeployData[this.MissionTypeDef.CiviliansToDeplopy.RandomValue()];
            for (int i = 0; i < civs.Length; i++)
            {
                GeoFaction faction = this.Site.Owner;
                var identity = Site.GeoLevel.CharacterGenerator.GenerateRandomSoldierIdentity(faction, new RandomIdentityOptions());
                TacCharacterData characterData = new TacCharacterData()
                {
                    GameTags = recontags.Concat(identity.GetGameTags()).ToArray(),
                    ComponentSetTemplate = this.MissionTypeDef.CivilianCharacterDef.Data.ComponentSetTemplate,
                    CurrentHealth = -1,
                    CurrentWP = -1,
                    ViewElementDef = this.MissionTypeDef.CivilianCharacterDef.Data.ViewElementDef,
                    Name = identity.Name,
                };
                ActorDeployData actorDeployData = new ActorDeployData(characterData)
                {
                    DeployCost = 0.0f,
                    Unique = true,
                    CanBeInitialDeployment = true,
                    CanBeReinforcement = false,
                    ChanceWeight = 1f,
                    CanFailToSpawn = false,
                    ActorTags = new List<ActorDeploymentTagDef>()
                    {
                        this.MissionTypeDef.CivilainDeploymentTagDef as ActorDeploymentTagDef
                    }
                };
                civs[i] = actorDeployData;
            }
            return civs;
        }

        /// <summary>
        /// InProgress and AttackersWon both replace the diplomacy list with the owner's lost-reward
        /// values. DefendersWon adds the potential reward and reveals every recorded attacking
        /// site, whether or not it still functions. Any other status leaves the reward untouched
        /// here.
        /// </summary>
        protected override void GenerateTacticalReward(TacMissionResult result, GeoFactionReward reward)
        {
            GeoLevelController level = Site.GeoLevel;
            switch (Status)
            {
                case GeoscapeMissionStatus.InProgress:
                case GeoscapeMissionStatus.AttackersWon:
                    {
                        reward.ApplySecondaryDiplomacyEffects = true;
                        var lostReward = Site.Owner.Def.HavenDefenseLostReward;
                        reward.Diplomacy = new List<RewardDiplomacyChange>();
                        if (!Site.Owner.IsNeutralFaction)
                        {
                            int factionVal = Mathf.RoundToInt((float)lostReward.FactionDiplomacyValue);
                            reward.Diplomacy.Add(new RewardDiplomacyChange(Site.Owner, factionVal));
                        }
                        int leaderVal = Mathf.RoundToInt((float)lostReward.LeaderDiplomacyValue);
                        reward.Diplomacy.Add(new RewardDiplomacyChange(Haven.Leader, leaderVal));
                        break;
                    }
                case GeoscapeMissionStatus.DefendersWon:
                    {
                        MissionRewardDescription potentialReward = GetPotentialReward();
                        reward.AddRewardDescription(potentialReward);                       
                        reward.RevealedSites = _attackingSites.ToList();
                        break;
                    }
            }
            FactionResult tacMissionFactionResult = result.GetResultByFacionDef(Site.GeoLevel.ViewerFaction.Def.PPFactionDef);
            if (reward.Diplomacy != null)
            {
                // Reputation telemetry is sent only when the diplomacy list holds a non-zero
                // change for the site owner.
                int ownerDiplomacyChange = reward.Diplomacy.FirstOrDefault((RewardDiplomacyChange change) => change.Party == Site.Owner)?.Value ?? 0;
                if (ownerDiplomacyChange != 0)
                {
                    SendOnReputationChangeTelemetryEvent(Site.Owner, ownerDiplomacyChange, "HavenDefense");
                }
            }
            AmplitudeWebClient instance = AmplitudeWebClient.Instance;
            if (instance.Enabled)
            {
                instance.OnResourcesChanged(reward.Resources, "HavenDefense");
            }
        }
        #region Interpolation

        /// <summary>
        /// Interpolation keys resolve through GetDefaultValue.
        /// </summary>
        public object GetValue(string key)
        {
            return this.GetDefaultValue(key);
        }

        #endregion
    }
}
