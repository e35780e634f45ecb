/*
 * Tracks progress toward Geoscape achievements and reports it to the shared AchievementTracker.
 * Start fetches that tracker; OnLevelStart keeps the level and subscribes to Phoenix faction
 * events for recruits, facility state changes, manufacturing, research and captures. Each handler
 * fans out to several progress methods, while other game code calls the remaining public methods
 * directly. Every progress method follows one pattern: fetch the achievement by string id, give up
 * if it is missing or already completed, update it, then store it through the tracker. Start must
 * run before any progress call, and methods that read _level also need OnLevelStart first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using Base.Achievements;
using Base.Levels;
using Base.UI;
using Base.Core;
using Base.Serialization.General;

using PhoenixPoint.Common;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;

using UnityEngine;

namespace PhoenixPoint.Geoscape.Achievements
{
    public class GeoAchievementTracker : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; every progress method dereferences it.
        /// </summary>
        private AchievementTracker _tracker = null;
        /// <summary>
        /// Set in OnLevelStart; the base, facility and research checks read it.
        /// </summary>
        private GeoLevelController _level = null;

        /// <summary>
        /// Nest, Lair and Citadel types are compared by reference with a destroyed base's type def
        /// to choose which achievement AlienBaseDestroyedProgress sets.
        /// </summary>
        public GeoAlienBaseTypeDef NestTypeDef;
        public GeoAlienBaseTypeDef LairTypeDef;
        public GeoAlienBaseTypeDef CitadelTypeDef;
        public GeoAlienBaseTypeDef PalaceTypeDef;
        /// <summary>
        /// Compared with ResearchElement.ResearchID to detect the research behind the
        /// ResearchScylla achievement.
        /// </summary>
        public string LivingQueenResearchID;

        public GeoAchievementTrackerInstanceData RecordInstanceData()
        {
            // The instance data type declares no members, so nothing is carried, and OnLevelStart
            // ignores the instance it receives.
            return new GeoAchievementTrackerInstanceData();
        }

        public void Start()
        {
            _tracker = GameUtl.GameComponent<AchievementTracker>();
        }

        public void OnLevelStart(GeoLevelController level, GeoAchievementTrackerInstanceData instanceData)
        {
            _level = level;

            level.PhoenixFaction.OnRecruitJoinedFaction += PhoenixFaction_OnRecruitJoinedFaction;
            level.PhoenixFaction.OnFactionFacilityStateChanged += PhoenixFaction_OnFactionFacilityStateChanged;
            level.PhoenixFaction.ItemManufacturedEventHandler += PhoenixFaction_ItemManufactured;
            level.PhoenixFaction.ResearchCompletedEventHandler += PhoenixFaction_ResearchCompleted;
            level.PhoenixFaction.OnCaptureUnit += PhoenixFaction_OnCaptureUnit;
        }

        private bool ShouldUpdateAchievement(Achievement ach)
        {
            // The gate every progress method uses: null covers an id the tracker does not return,
            // and a completed achievement is never touched again.
            return (ach != null) && (ach.Completed == false);
        }

        private void PhoenixFaction_OnCaptureUnit(GeoTacUnit unit)
        {
            CaptureAllAlienTypesProgress(unit);
        }

        private void PhoenixFaction_OnFactionFacilityStateChanged(GeoPhoenixFaction faction, GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState)
        {
            // Only a facility leaving the under-construction state counts, and not when it left by
            // being destroyed. All other state changes are ignored.
            if (prevState != GeoPhoenixFacility.FacilityState.UnderContstruction)
            {
                return;
            }

            if (facility.State == GeoPhoenixFacility.FacilityState.Destroyed)
            {
                return;
            }

            BuildAllFacilitiesProgress();
            BuildSingleFacilityProgress();
            FullyBuildBase(facility.PxBase);
        }

        private void PhoenixFaction_OnRecruitJoinedFaction(GeoPhoenixFaction faction, GeoCharacter character, IGeoCharacterContainer container, IGeoCharacterContainer originalContainer)
        {
            // A recruit updates the boolean recruit achievement, then runs three checks on the new
            // character's classes and stats.
            RecruitSoldierProgress();

            AllDualClassComboProgress(character);
            MaxSoldierStatsProgress(character);
            RecruitAllClassesProgres(character);
        }

        private void PhoenixFaction_ItemManufactured(GeoFaction faction, ItemDef item)
        {
            ManufactureAnyItemProgress();
            // A vehicle counts toward both the any-item and the any-vehicle achievements. Every
            // item, vehicle or not, is also offered to the all-items list.
            if (item is VehicleItemDef)
            {
                ManufactureAnyVehicleProgress();
            }
            ManufactureAllItemsProgress(item);
        }

        private void PhoenixFaction_ResearchCompleted(GeoFaction faction, ResearchElement research)
        {
            ResearchScyllaProgress(research);
            AllResearchesProgress(research);
            AllPhoenixResearchesProgress();
            AllFactionResearchesProgress(research);
        }

        public void TradeResourcesProgress(IEnumerable<ResourceUnit> resources)
        {
            // Only units with a positive Value count, each adding its RoundedValue. For example,
            // units rounding to 10 and 3 plus one negative unit add 13. A total of 0 returns
            // before the tracker is asked for anything.
            int overallProgress = resources.Where(r => r.Value > 0).Sum(r => r.RoundedValue);
            if (overallProgress == 0)
            {
                return;
            }

            var achievement = _tracker.GetAchievement<NumberAchievement>("TradeResources");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Add(overallProgress);
            _tracker.StoreAchievementProgress(achievement);
        }

        public void ScrapItemsProgress(GeoItem item, int amount)
        {
            var achievement = _tracker.GetAchievement<NumberAchievement>("ScrapItems");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // An item's worth is the sum of its rounded scrap price units. With a price rounding
            // to 20 and 5 and an amount of 3, the achievement gains 75.
            int scrapAmount = item.ItemDef.ScrapPrice.Sum(t => t.RoundedValue);

            achievement.Add(amount * scrapAmount);
            _tracker.StoreAchievementProgress(achievement);
        }

        public void ScannerProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("ScanAbilityUsed");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // Boolean achievements are marked by setting Progress to true; the base-count,
            // facility-list, stats and tutorial checks call Complete() instead.
            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void RecruitSoldierProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("RecruitSoldier");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }
            
            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void ControlPhoenixBaseProgress()
        {
            var achievement = _tracker.GetAchievement<NumberAchievement>("PhoenixBases");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // Completes outright once the number of Phoenix bases reaches Max. With Max 5 and 4
            // bases, it returns and stores nothing.
            if (achievement.Max > _level.PhoenixFaction.Bases.Count())
            {
                return;
            }

            achievement.Complete();
            _tracker.StoreAchievementProgress(achievement);
        }

        public void BuildSingleFacilityProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("BuildSingleFacility");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void FullyBuildBase(GeoPhoenixBase pxBase)
        {
            // The base must have no free tile and no facility still under construction before the
            // achievement is even looked up.
            if (pxBase.Layout.GetFreeTiles().Count > 0)
            {
                return;
            }
            if (pxBase.Layout.Facilities.Any(f => f.State == GeoPhoenixFacility.FacilityState.UnderContstruction))
            {
                return;
            }

            var achievement = _tracker.GetAchievement<BooleanAchievement>("FullyBuildBase");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void BuildAllFacilitiesProgress()
        {
            var achievement = _tracker.GetAchievement<DefListAchievement>("BuildAllFacilities");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // Each non-null def in the achievement's allowed list must exist in at least one
            // Phoenix base, and the first missing def ends the check. Null entries are skipped,
            // and an empty list completes at once.
            foreach (PhoenixFacilityDef def in achievement.AllowedValues)
            {
                if (def == null)
                {
                    continue;
                }
                bool located = false;
                foreach (var liveBase in _level.PhoenixFaction.Bases)
                {
                    var facility = liveBase.Layout.Facilities.Where(f => f.Def == def);
                    if (!facility.Any())
                    {
                        continue;
                    }

                    located = true;
                    break;
                }

                if (!located)
                {
                    return;
                }
            }

            achievement.Complete();
            _tracker.StoreAchievementProgress(achievement);
        }

        public void AlienBaseDestroyedProgress(GeoAlienBase alienBase)
        {
            if (alienBase == null)
            {
                return;
            }

            BooleanAchievement achievement = null;

            // Any other base type leaves achievement null, so the null test below returns early.
            if (alienBase.AlienBaseTypeDef == NestTypeDef)
            {
                achievement = _tracker.GetAchievement<BooleanAchievement>("DestroyNest");
            }
            else if (alienBase.AlienBaseTypeDef == LairTypeDef)
            {
                achievement = _tracker.GetAchievement<BooleanAchievement>("DestroyLair");
            }
            else if (alienBase.AlienBaseTypeDef == CitadelTypeDef)
            {
                achievement = _tracker.GetAchievement<BooleanAchievement>("DestroyCitadel");
            }


            if (achievement == null || ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void StealReseachProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("StealResearch");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }
            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void StealAircraftProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("StealAircraft");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }
            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void SurvivedAmbushMissionProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("SurviveAmbush");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }
            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void RaidHavenResourcesProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("RaidHavenResources");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void CheckForFullScavengingReward(FactionResult result)
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("FullScavengingReward");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // Requires a total objective completion of 1.0 or more; a result of 0.99 returns
            // without change.
            if (result.GetTotalObjectiveXPCompletion() < 1.0f)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void SabotageHavenZoneProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("SabotageHavenZone");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        private void ManufactureAnyItemProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("ManufactureAnyItem");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        private void ManufactureAnyVehicleProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("ManufactureAnyVehicle");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        private void ManufactureAllItemsProgress(ItemDef itemDef)
        {
            var achievement = _tracker.GetAchievement<DefListAchievement>("ManufactureAllItems");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // The store runs only when AddNotContained returns true, so an item already in the
            // list causes no store call.
            if (!achievement.AddNotContained(itemDef))
            {
                return;
            }
            
            _tracker.StoreAchievementProgress(achievement);
        }

        private void ResearchScyllaProgress(ResearchElement research)
        {
            // Any research other than the one named by LivingQueenResearchID is ignored.
            if (research.ResearchID != LivingQueenResearchID)
            {
                return;
            }

            var achievement = _tracker.GetAchievement<BooleanAchievement>("ResearchScylla");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void CheckDiplomacyProgress(PartyDiplomacyState currentState, GeoFaction with)
        {
            // Each threshold is compared with >= in the enum's numeric order. One call can
            // therefore set every achievement whose threshold the current state meets or passes,
            // before the allied-with-all list is checked.
            CheckCurrentDiplomacyState(currentState, PartyDiplomacyState.Friendly, "ReachFriendlyDiplomacyState");
            CheckCurrentDiplomacyState(currentState, PartyDiplomacyState.Pact, "ReachPactDiplomacyState");
            CheckCurrentDiplomacyState(currentState, PartyDiplomacyState.Allied, "ReachAlliedDiplomacyState");
            CheckAllDiplomacyProgress(currentState, with);
        }

        private void CheckAllDiplomacyProgress(PartyDiplomacyState state, GeoFaction with)
        {
            // Only states at or above Allied add the partner faction's def to the list.
            if (state < PartyDiplomacyState.Allied)
            {
                return;
            }

            var achievement = _tracker.GetAchievement<DefListAchievement>("ReachAlliedWithAll");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // Unlike the list methods that check AddNotContained's result, this stores whether or
            // not the def was newly added.
            achievement.AddNotContained(with.Def);
            _tracker.StoreAchievementProgress(achievement);
        }

        private void CheckCurrentDiplomacyState(PartyDiplomacyState currentState, PartyDiplomacyState minValid, string id)
        {
            Achievement achievement = null;
            // Below minValid no lookup happens, so achievement stays null and the method returns
            // early.
            if (currentState >= minValid)
            {
                achievement = _tracker.GetAchievement<BooleanAchievement>(id);
            }

            if (achievement == null || ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        public void AllDualClassComboProgress(GeoCharacter character)
        {
            // Needs a progression, at least two specializations and a character in the viewer
            // faction. The pair is built from the AchievementID of the first and the last
            // specialization.
            if (character.Progression == null)
            {
                return;
            }
            var specs = character.Progression.GetSpecializations();
            if (specs.Count() < 2)
            {
                return;
            }

            if (!character.Faction.IsViewerFaction)
            {
                return;
            }

            var achievement = _tracker.GetAchievement<StringListAchievement>("AllClassCombo");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // The pair counts as unordered: a combo already stored in either order is known, and
            // a new one is stored in the soldier's order.
            string value = specs.First().AchievementID + "," + specs.Last().AchievementID;
            string reversed = specs.Last().AchievementID + "," + specs.First().AchievementID;
            // Example: specializations A then B give "A,B". If either "B,A" or "A,B" is already
            // stored, nothing is added and nothing is stored.
            if (achievement.Contains(reversed) || !achievement.AddNotContained(value))
            {
                return;
            }

            _tracker.StoreAchievementProgress(achievement);
        }

        public void MaxSoldierStatsProgress(GeoCharacter character)
        {
            if (character.Progression == null)
            {
                return;
            }
            if (!character.Faction.IsViewerFaction)
            {
                return;
            }

            var progression = character.Progression;
            var stats = character.GetProgressionBaseStats();
            // Returns if any of the three progression maxima exceeds the base stat paired with it
            // here: Strength against Endurance, Will against Willpower, Speed against Speed. The
            // achievement completes only when none of them exceeds its pair.
            if ((progression.GetMaxBaseStat(CharacterBaseAttribute.Strength) > stats.Endurance)
              ||(progression.GetMaxBaseStat(CharacterBaseAttribute.Will) > stats.Willpower)
              ||(progression.GetMaxBaseStat(CharacterBaseAttribute.Speed) > stats.Speed))
            {
                return;
            }

            var achievement = _tracker.GetAchievement<BooleanAchievement>("MaxSoldierStats");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Complete();
            _tracker.StoreAchievementProgress(achievement);
        }

        public void CompleteTutorialProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("CompleteTutorial");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            achievement.Complete();
            _tracker.StoreAchievementProgress(achievement);
        }

        public void RecruitAllClassesProgres(GeoCharacter character)
        {
            if (character.Progression == null)
            {
                return;
            }

            // The main specialization def is the list entry. A class already listed leaves the
            // achievement unstored.
            var spec = character.Progression.MainSpecDef;

            var achievement = _tracker.GetAchievement<DefListAchievement>("RecruitAllClasses");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            if (!achievement.AddNotContained(spec))
            {
                return;
            }

            _tracker.StoreAchievementProgress(achievement);
        }

        public void CaptureAllAlienTypesProgress(GeoTacUnit captured)
        {
            // The captured unit's class def is the list entry. Repeat captures of an already
            // listed class add nothing and store nothing.
            var classDef = captured.ClassDef;

            var achievement = _tracker.GetAchievement<DefListAchievement>("CaptureAllAlienTypes");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            if (!achievement.AddNotContained(classDef))
            {
                return;
            }
            _tracker.StoreAchievementProgress(achievement);
        }

        private void AllResearchesProgress(ResearchElement research)
        {
            var achievement = _tracker.GetAchievement<StringListAchievement>("ResearchAllProjects");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // Entries are the research def's Id strings, so each distinct completed research adds
            // one entry.
            if (!achievement.AddNotContained(research.ResearchDef.Id))
            {
                return;
            }

            _tracker.StoreAchievementProgress(achievement);
        }

        private void AllPhoenixResearchesProgress()
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("ResearchAllPhoenixProjects");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // Set only when no noncompleted research belongs to the Phoenix faction def.
            if (_level.PhoenixFaction.Research.Noncompleted.Any(r => r.ResearchDef.Faction == _level.PhoenixFaction.Def))
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

        private void AllFactionResearchesProgress(ResearchElement research)
        {
            var achievement = _tracker.GetAchievement<BooleanAchievement>("ResearchAllFactionProjects");
            if (ShouldUpdateAchievement(achievement) == false)
            {
                return;
            }

            // Uses the faction of the research just completed. The achievement is set only when
            // every research in the full array with that same faction def is completed.
            if (UnityUtil.GetEnumerator(_level.PhoenixFaction.Research.AllResearchesArray).Any(r => (r.ResearchDef.Faction == research.ResearchDef.Faction) && (r.IsCompleted == false)))
            {
                return;
            }

            achievement.Progress = true;
            _tracker.StoreAchievementProgress(achievement);
        }

    }

    /// <summary>
    /// All members would be serialized by default, but the type declares none.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeAll)]
    public class GeoAchievementTrackerInstanceData
    {
    }
}
