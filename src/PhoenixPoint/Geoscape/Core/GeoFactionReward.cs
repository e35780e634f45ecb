/*
 * A reward is filled in through its public fields and AddRewardDescription, then carried out by
 * Apply. Apply reads the current GeoLevelController and performs each kind of effect in a fixed
 * order on the faction, the site, the vehicle and the level. Each effect carried out is copied
 * into a new GeoFactionRewardApplyResult, which is stored as ApplyResult before the first effect,
 * and from then on HasRewards answers from that record. Recruits, captured aliens, skill points
 * and base conversion happen only for a GeoPhoenixFaction. The encounter, cutscene and game over
 * steps come last, after every other change.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.UI.VideoPlayback;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Levels.Objectives;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// Everything that a mission, an encounter, a purchase or a new base gives to a faction. It is
    /// filled first and applied once; Apply records what it did in ApplyResult.
    /// </summary>
    public class GeoFactionReward
    {
        public string Reason;

        public GeoFaction SourceFaction;

        public ResourcePack Resources = new ResourcePack();

        public ItemStorage Items = new ItemStorage();

        public List<GeoCharacter> Units = new List<GeoCharacter>();

        public List<GeoTacUnit> CapturedAliens = new List<GeoTacUnit>();

        public List<GeoVehicle> ExistingVehicles = new List<GeoVehicle>();

        public List<RewardResearchElement> Research = new List<RewardResearchElement>();

        public List<RewardDiplomacyChange> Diplomacy = new List<RewardDiplomacyChange>();

        /// <summary>
        /// When set, every change between two factions also moves the other factions' attitudes.
        /// </summary>
        public bool ApplySecondaryDiplomacyEffects;

        public List<GeoSite> RevealedSites = new List<GeoSite>();

        public List<GeoSite> DestroySites = new List<GeoSite>();

        public List<KeyValuePair<GeoHavenZone, int>> DamageZones = new List<KeyValuePair<GeoHavenZone, int>>();

        public List<KeyValuePair<GeoHaven, int>> ChangeHavenPopulation = new List<KeyValuePair<GeoHaven, int>>();

        public List<RewardMaxDiplomacyStateChange> SetMaxDiplomacyState = new List<RewardMaxDiplomacyStateChange>();

        public List<RewardSetDiplomaticObjective> SetDiplomaticObjectives = new List<RewardSetDiplomaticObjective>();

        public List<GeoFactionObjective> GiveObjectives = new List<GeoFactionObjective>();

        public List<KeyValuePair<string, int>> VariablesChange = new List<KeyValuePair<string, int>>();

        public List<GeoSite> AlienAttackHavens = new List<GeoSite>();

        public string TriggerEncounterID;

        public bool ConvertSiteToPhoenixBase;

        public int AddAircraftDamage;

        public int AddSoldiersDamage;

        public int AddSoldiersTiredness;

        public int AddAllSoldiersDamage;

        public int AddAllSoldiersTiredness;

        public int FactionSkillPoints;

        public int SDIChange;

        public RewardStartCustomMission StartMission;

        public VideoPlaybackSourceDef Cinematic;

        public GeoFaction GameOverVictoryFaction;

        public GeoFactionRewardApplyResult ApplyResult { get; private set; }

        /// <summary>
        /// Appends the description's resources and diplomacy changes to what is already pending. A
        /// null part is skipped, and adding the same description twice adds its contents twice.
        /// </summary>
        public void AddRewardDescription(MissionRewardDescription description)
        {
            if (description.Resources != null)
            {
                Resources.AddRange(description.Resources);
            }
            if (description.DiplomacyChange != null)
            {
                Diplomacy.AddRange(description.DiplomacyChange);
            }
        }

        public bool HasRewards()
        {
            // Before Apply, this checks only resources, items, units, aliens, vehicles, research,
            // diplomacy and revealed sites, so a reward holding only an SDIChange, for example,
            // answers false. After Apply it defers to the result, which counts every recorded
            // effect.
            return ApplyResult != null ? ApplyResult.HasRewards() : Resources.Any() || !Items.IsEmpty || Units.Count > 0
                || CapturedAliens.Count > 0 || ExistingVehicles.Count > 0 || Research.Count > 0 || Diplomacy.Count > 0
                || RevealedSites.Count > 0;
        }

        /// <summary>
        /// Applies the reward for the faction at the site, through the vehicle when one is given.
        /// A diplomacy change without a target is toward the rewarded faction.
        /// </summary>
        public GeoFactionRewardApplyResult Apply(GeoFaction faction, GeoSite site, GeoVehicle vehicle = null)
        {
            // Fetched once up front. It needs a current level that carries a GeoLevelController,
            // and it serves the faction lookup, event system, alien faction and view below.
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // Null for every faction except Phoenix, and that is what skips the Phoenix-only steps
            // below.
            GeoPhoenixFaction phoenix = faction as GeoPhoenixFaction;
            GeoFactionRewardApplyResult result = new GeoFactionRewardApplyResult { RelatedSite = site };
            // Stored before any effect runs. Calling Apply again repeats every effect and replaces
            // this record with a new one.
            ApplyResult = result;

            if (Resources.Any())
            {
                faction.Wallet.Give(Resources, OperationReason.Reward);
                result.Resources.AddRange(Resources);
            }
            if (!Items.IsEmpty)
            {
                faction.ItemStorage.AddItems(Items);
                result.Items.AddItems(Items);
            }
            foreach (GeoCharacter unit in Units)
            {
                // A recruit goes into the vehicle when one was passed and into the site otherwise.
                // For a faction other than Phoenix no recruit is added, but the unit is still
                // listed with a null Container.
                IGeoCharacterContainer container = phoenix != null
                    ? phoenix.AddRecruit(unit, (IGeoCharacterContainer)vehicle ?? site)
                    : null;
                result.Units.Add(new GeoFactionRewardApplyResult.UnitResult { Unit = unit, Container = container });
            }
            if (phoenix != null)
            {
                // Aliens are captured and recorded only for Phoenix; for other factions the list
                // is ignored entirely.
                foreach (GeoTacUnit alien in CapturedAliens)
                {
                    phoenix.CaptureUnit(alien);
                    result.CapturedAliens.Add(alien);
                }
            }
            foreach (GeoVehicle stolen in ExistingVehicles)
            {
                stolen.Owner = faction;
                result.Vehicles.Add(stolen);
            }
            foreach (RewardResearchElement research in Research)
            {
                faction.Research.GiveResearch(research.ReserachDef, research.Progress);
                result.Research.Add(research);
            }
            foreach (RewardDiplomacyChange change in Diplomacy)
            {
                // A party that is gone (a haven's leader no longer there) is skipped.
                if (change.Party == null)
                {
                    continue;
                }
                // A null Target means the rewarded faction. For example, a change with a faction
                // as Party, a null Target and Value 5 raises that party's diplomacy toward the
                // rewarded faction by 5, and the result stores the resolved target instead of
                // null.
                IDiplomaticParty target = change.Target ?? faction;
                change.Party.Diplomacy.ModifyDiplomacy(target, change.Value);
                // Secondary effects need both sides to be GeoFaction; any other kind of diplomatic
                // party gets only the direct change.
                if (ApplySecondaryDiplomacyEffects && change.Party is GeoFaction party && target is GeoFaction towards)
                {
                    party.Diplomacy.ApplySecondaryFactionAttitudeChange(towards, change.Value);
                }
                result.Diplomacy.Add(new RewardDiplomacyChange(change.Party, target, change.Value));
            }
            foreach (GeoSite revealed in RevealedSites)
            {
                revealed.RevealSite(faction);
                result.RevealedSites.Add(revealed);
            }
            foreach (GeoSite destroyed in DestroySites)
            {
                destroyed.DestroySite();
                result.DestroySites.Add(destroyed);
            }
            foreach (KeyValuePair<GeoHavenZone, int> zoneDamage in DamageZones)
            {
                zoneDamage.Key.AddDamage(zoneDamage.Value);
                result.DamageZones.Add(zoneDamage);
            }
            foreach (KeyValuePair<GeoHaven, int> populationChange in ChangeHavenPopulation)
            {
                populationChange.Key.Population += populationChange.Value;
                result.ChangeHavenPopulation.Add(populationChange);
            }
            foreach (RewardMaxDiplomacyStateChange stateChange in SetMaxDiplomacyState)
            {
                // Each listed faction gets its maximum diplomacy state toward the rewarded faction
                // set, not the other way round.
                stateChange.Faction.Diplomacy.SetMaxDiplomacyState(faction, stateChange.State);
                result.ChangeMaxDiplomacyState.Add(stateChange);
            }
            foreach (RewardSetDiplomaticObjective objective in SetDiplomaticObjectives)
            {
                GeoFaction withFaction = level.GetFaction(objective.WithFaction);
                withFaction.Diplomacy.SetDiplomacyObjective(faction, objective.Title, objective.Description, objective.PointOfInterest);
                // A faction that is given several objectives is listed in the result only once.
                if (!result.FactionDiplomacyObjectiveChanged.Contains(withFaction))
                {
                    result.FactionDiplomacyObjectiveChanged.Add(withFaction);
                }
            }
            // Objectives and event variables are applied but never recorded in the result, so they
            // add nothing to HasRewards.
            foreach (GeoFactionObjective objective in GiveObjectives)
            {
                faction.AddObjective(objective);
            }
            foreach (KeyValuePair<string, int> variable in VariablesChange)
            {
                level.EventSystem.SetVariable(variable.Key, variable.Value);
            }
            // Aircraft damage needs a vehicle. An AddAircraftDamage of 20 removes 20 maintenance
            // points, and the result stores the requested 20 whatever AddMaintenancePoints does
            // with it.
            if (vehicle != null && AddAircraftDamage != 0)
            {
                vehicle.AddMaintenancePoints(-AddAircraftDamage);
                result.DamagedAircrafts[vehicle] = AddAircraftDamage;
            }
            if (vehicle != null)
            {
                // Only soldiers aboard the passed vehicle are affected here, and each result entry
                // holds the amount the helper actually applied.
                foreach (GeoCharacter soldier in vehicle.Soldiers)
                {
                    if (AddSoldiersDamage != 0)
                    {
                        result.DamagedSoldiers[soldier] = DamageSoldier(soldier, AddSoldiersDamage);
                    }
                    if (AddSoldiersTiredness != 0)
                    {
                        result.TiredSoldiers[soldier] = TireSoldier(soldier, AddSoldiersTiredness);
                    }
                }
            }
            if (AddAllSoldiersDamage != 0 || AddAllSoldiersTiredness != 0)
            {
                // Reaches every human soldier of the faction, but the result records only the
                // requested amounts, not per-soldier figures.
                foreach (GeoCharacter soldier in faction.HumanSoldiers)
                {
                    if (AddAllSoldiersDamage != 0)
                    {
                        DamageSoldier(soldier, AddAllSoldiersDamage);
                    }
                    if (AddAllSoldiersTiredness != 0)
                    {
                        TireSoldier(soldier, AddAllSoldiersTiredness);
                    }
                }
                result.AllSoldiersDamage = AddAllSoldiersDamage;
                result.AllSoldiersTiredness = AddAllSoldiersTiredness;
            }
            // Skill points apply only to Phoenix, and a negative value takes points away.
            if (phoenix != null && FactionSkillPoints != 0)
            {
                phoenix.Skillpoints += FactionSkillPoints;
                result.FactionSkillPoints = FactionSkillPoints;
            }
            if (SDIChange != 0)
            {
                level.AlienFaction.SDI += SDIChange;
                result.SDIChange = SDIChange;
            }
            foreach (GeoSite haven in AlienAttackHavens)
            {
                // Only havens for which AttackHaven returns true are recorded.
                if (level.AlienFaction.AttackHaven(haven))
                {
                    result.SpawnedHavenDefensesAt.Add(haven);
                }
            }
            // Needs Phoenix and a site. The new base is read back from the site's GeoPhoenixBase
            // component after activation.
            if (ConvertSiteToPhoenixBase && phoenix != null && site != null)
            {
                phoenix.ActivatePhoenixBase(site);
                result.NewPhoenixBase = site.GetComponent<GeoPhoenixBase>();
            }
            if (StartMission != null && site != null)
            {
                // The cast relies on CreateCustomMission leaving a GeoCustomMission as the site's
                // active mission. The win and loss event IDs go on the mission, while KeepEventID
                // becomes the site's encounter.
                site.CreateCustomMission(StartMission.MissionTypeDef);
                GeoCustomMission mission = (GeoCustomMission)site.ActiveMission;
                mission.WinTriggerEventID = StartMission.WonEventID;
                mission.LoseTriggerEventID = StartMission.LostEventID;
                site.EncounterID = StartMission.KeepEventID;
                result.StartMission = mission;
            }
            if (!string.IsNullOrEmpty(TriggerEncounterID))
            {
                // The context carries the site and vehicle exactly as passed to Apply, so either
                // may be null.
                level.EventSystem.TriggerGeoscapeEvent(TriggerEncounterID, new GeoscapeEventContext(site, faction, vehicle));
            }
            if (Cinematic != null)
            {
                level.View.ToCutsceneState(Cinematic);
            }
            if (GameOverVictoryFaction != null)
            {
                level.TriggerGameOver(GameOverVictoryFaction);
            }
            return result;
        }

        /// <summary>
        /// Takes health down to no less than 1 and returns the damage actually done.
        /// </summary>
        private static int DamageSoldier(GeoCharacter soldier, int damage)
        {
            // With 30 health, damage 50 sets max(1, -20) = 1 and returns 29, while damage -10 sets
            // 40 and returns -10. The return is read back after Set, so any limit that Set applies
            // shows in it.
            float before = soldier.Health;
            soldier.Health.Set(Mathf.Max(1f, before - damage));
            return Mathf.RoundToInt(before - soldier.Health);
        }

        /// <summary>
        /// Takes stamina down to no less than 0 and returns the stamina actually lost.
        /// </summary>
        private static int TireSoldier(GeoCharacter soldier, int tiredness)
        {
            // With 10 stamina, tiredness 25 sets max(0, -15) = 0 and returns 10; the difference is
            // read back after Set.
            float before = soldier.Fatigue.Stamina;
            soldier.Fatigue.Stamina.Set(Mathf.Max(0f, before - tiredness));
            return Mathf.RoundToInt(before - soldier.Fatigue.Stamina);
        }
    }
}
