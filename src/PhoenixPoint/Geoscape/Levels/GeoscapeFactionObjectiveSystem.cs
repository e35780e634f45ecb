/*
 * Turns geoscape events into objectives, and every objective this class adds goes onto the Phoenix
 * faction's list. OnLevelStart must run first: it caches the level controller and subscribes
 * handlers to map, diplomacy, zone-building, objective-completion and research events. Each
 * handler filters its event, then builds an objective with one of the Create methods and sets its
 * title from the serialized text fields. Completing an objective removes it. Finishing the
 * containment facility also adds the capture-based research objectives that were held back, and
 * sets a tag that later research reveals check.
 */
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Levels.Objectives;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
    public class GeoscapeFactionObjectiveSystem : MonoBehaviour
    {
        public LocalizedTextBind HavenDefenseObjectiveTitle;

        public LocalizedTextBind ActiveAlienBasesObjectiveTitle;

        public LocalizedTextBind CompleteResearchObjectiveTitle;

        public LocalizedTextBind FindAllPhoenixBasesObjectiveTitle;

        public LocalizedTextBind FindNextPhoenixBaseObjectiveTitle;

        public LocalizedTextBind BuildFacilityObjectiveTitle;

        public LocalizedTextBind MoonlaunchObjectiveTitle;

        /// <summary>
        /// Each zone def here is paired with the title above it in Faction_OnZoneBuilt; a built
        /// zone matching none of the three defs produces no objective.
        /// </summary>
        public GeoHavenZoneDef MoonlaunchZoneDef;

        public LocalizedTextBind TWFortressObjectiveTitle;

        public GeoHavenZoneDef TWFortressZoneDef;

        public LocalizedTextBind LeviathanChamberObjectiveTitle;

        public GeoHavenZoneDef LeviathanChamberZoneDef;

        /// <summary>
        /// Compared with ResearchElement.ResearchID when research completes, to start the chain of
        /// find-next-base objectives.
        /// </summary>
        public string FindAllPhoenixBasesResearchTrigger;

        public string BuildContaimentResearchId;

        public PhoenixFacilityDef ContaimentFacilityDef;

        /// <summary>
        /// Marks the research that gets objectives, both when it is revealed and when it becomes
        /// available.
        /// </summary>
        public ResearchTagDef CriticalPathResearchTag;

        /// <summary>
        /// Added to the Phoenix faction once the containment facility objective completes;
        /// OnResearchRevealed reads it to decide whether capture-based research may get an
        /// objective.
        /// </summary>
        public FactionFunctionalityTagDef ContaimentBuildedTag;

        /// <summary>
        /// Reads through _level, so it cannot be used before OnLevelStart has assigned _level.
        /// </summary>
        private GeoFaction PhoenixFaction => _level.PhoenixFaction;

        private GeoLevelController _level;

        private List<GeoFactionObjective> _removedObjectives = new List<GeoFactionObjective>();

        public void OnLevelStart()
        {
            // Expects a GeoLevelController on the same GameObject.
            _level = GetComponent<GeoLevelController>();
            _level.Map.SiteMissionStarted += OnSiteMissionStarted;
            _level.Map.SiteInspectedChanged += OnSiteInspectedChanged;
            using (IEnumerator<GeoFaction> enumerator = _level.Factions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Declared inside the loop body, so each lambda below captures its own faction
                    // rather than a shared loop variable.
                    GeoFaction faction = enumerator.Current;
                    if (faction.Diplomacy != null)
                    {
                        // The diplomacy event does not pass the faction it belongs to, so the
                        // lambda adds it before forwarding.
                        faction.Diplomacy.OnFactionDiplomaticObjectiveChanged += delegate (FactionDiplomacyState state, GeoSite poi)
                        {
                            OnFactionDiplomaticObjectiveChanged(faction, state, poi);
                        };
                        faction.Diplomacy.OnAggressionRequestAccepted += OnFactionAggressionRequestAccepted;
                    }
                    // These two subscriptions apply to every faction, including those without
                    // diplomacy.
                    faction.OnZoneBuilt += Faction_OnZoneBuilt;
                    faction.ObjectiveCompleted += OnObjectiveCompleted;
                }
            }
            // The research handlers and the Phoenix-only objective-completion handler are attached
            // only when the Phoenix faction has research.
            if (PhoenixFaction.Research != null)
            {
                PhoenixFaction.Research.OnResearchRevealed += OnResearchRevealed;
                PhoenixFaction.Research.OnResearchAvailable += OnResearchAvailable;
                PhoenixFaction.Research.OnResearchCompleted += OnResearchCompleted;
                PhoenixFaction.ObjectiveCompleted += PhoenixFaction_ObjectiveCompleted;
            }
        }

        private void OnResearchCompleted(ResearchElement research)
        {
            // The two checks are independent, so one ID matching both would add both objectives.
            if (research.ResearchID == FindAllPhoenixBasesResearchTrigger)
            {
                // Starts the nearest-base search from the faction's first site; First expects the
                // faction to own at least one site.
                AddFindNextPhoenixBaseObjective(_level.PhoenixFaction.Sites.First());
            }
            if (research.ResearchID == BuildContaimentResearchId)
            {
                AddBuildContaimentObjective();
            }
        }

        private void PhoenixFaction_ObjectiveCompleted(GeoFaction controller, GeoFactionObjective objective)
        {
            // Chains the search only when no other find-base objective remains besides the
            // completed one. The next search starts from the site of the base just found.
            if (objective is FindPhoenixBaseGeoFactionObjective && !controller.Objectives.OfType<FindPhoenixBaseGeoFactionObjective>().Where((FindPhoenixBaseGeoFactionObjective o) => o != objective).Any())
            {
                // The first related actor is cast to GeoSite, so the objective must report its
                // site first.
                GeoActor geoActor = objective.GetRelatedActors().First();
                AddFindNextPhoenixBaseObjective((GeoSite)geoActor);
            }
        }

        private void AddFindNextPhoenixBaseObjective(GeoSite site)
        {
            // Picks the nearest Phoenix base the faction has not visited. For example, with
            // unvisited bases at distances 3 and 7 from the given site, the one at 3 is chosen.
            GeoSite geoSite = (from s in _level.Map.SitesByType[GeoSiteType.PhoenixBase]
                               where !s.GetVisited(_level.PhoenixFaction)
                               orderby GeoMap.Distance(s, site)
                               select s).FirstOrDefault();
            // With no unvisited bases left, nothing is added and the chain of find-base objectives
            // ends.
            if (geoSite != null)
            {
                FindPhoenixBaseGeoFactionObjective objective = new FindPhoenixBaseGeoFactionObjective(_level.PhoenixFaction, geoSite.GetComponent<GeoPhoenixBase>())
                {
                    Title = FindNextPhoenixBaseObjectiveTitle
                };
                _level.PhoenixFaction.AddObjective(objective);
            }
        }

        private void AddBuildContaimentObjective()
        {
            // Its FacilityDef is what OnObjectiveCompleted compares with ContaimentFacilityDef.
            BuildFacilityGeoFactionObjective geoFactionObjective = new BuildFacilityGeoFactionObjective(_level.PhoenixFaction, ContaimentFacilityDef)
            {
                Title = BuildFacilityObjectiveTitle
            };
            _level.PhoenixFaction.AddObjective(geoFactionObjective);
        }

        private void AddFactionRequestObjective(GeoFaction fromFaction, GeoFaction forFaction, FactionAggressionRequest request)
        {
            FactionRequestFactionObjective geoFactionObjective = new FactionRequestFactionObjective(fromFaction, forFaction, request);
            _level.PhoenixFaction.AddObjective(geoFactionObjective);
        }

        public DiplomaticGeoFactionObjective CreateDiplomaticObjective(GeoFaction fromFaction, GeoFaction forFaction)
        {
            // Title and description are copied from the diplomacy state at creation time, so later
            // changes to that state do not reach this objective.
            FactionDiplomacyState factionDiplomacyState = fromFaction.Diplomacy.GetFactionDiplomacyState(forFaction);
            return new DiplomaticGeoFactionObjective(fromFaction, forFaction)
            {
                Title = factionDiplomacyState.Title,
                Description = factionDiplomacyState.Description
            };
        }

        public MissionGeoFactionObjective CreateHavenDefenseMissionObjective(GeoFaction fromFaction, GeoMission mission)
        {
            return new MissionGeoFactionObjective(fromFaction, mission)
            {
                Title = HavenDefenseObjectiveTitle,
                Description = mission.MissionDef.Description
            };
        }

        public ActiveSitesGeoFactionObjective CreateActiveAlienSitesObjective(GeoFaction fromFaction, GeoSiteType siteType, GeoFaction inspectedByFaction)
        {
            return new ActiveSitesGeoFactionObjective(fromFaction)
            {
                SiteType = siteType,
                InspectedByFaction = inspectedByFaction?.Def,
                Title = ActiveAlienBasesObjectiveTitle
            };
        }

        public ResearchGeoFactionObjective CreateResearchObjective(GeoFaction fromFaction, ResearchElement research)
        {
            return new ResearchGeoFactionObjective(fromFaction, research)
            {
                Title = CompleteResearchObjectiveTitle,
                Description = research.ResearchDef.ViewElementDef.Description
            };
        }

        public ResearchRequirementGeoFactionObjective CreateResearchRequirementObjective(GeoFaction fromFaction, ResearchElement research)
        {
            // Unlike CreateResearchObjective, no title is set here, only the description.
            return new ResearchRequirementGeoFactionObjective(fromFaction, research)
            {
                Description = research.ResearchDef.ViewElementDef.Description
            };
        }

        private void OnFactionDiplomaticObjectiveChanged(GeoFaction faction, FactionDiplomacyState state, GeoSite oldPoi)
        {
            GeoFaction targetFaction = _level.GetFaction(state.FactionDef, false);
            // Proceeds only when the diplomacy state concerns the Phoenix faction.
            if (!(targetFaction != _level.PhoenixFaction))
            {
                // Adds an objective only when a point of interest newly appears. Moving from one
                // point to another, or clearing it, adds nothing.
                if (oldPoi == null && state.PointOfInterest != null)
                {
                    targetFaction.AddObjective(CreateDiplomaticObjective(faction, targetFaction));
                }
            }
        }

        private void OnFactionAggressionRequestAccepted(GeoFaction faction, FactionDiplomacyState state, FactionAggressionRequest request)
        {
            GeoFaction targetFaction = _level.GetFaction(state.FactionDef, false);
            if (!(targetFaction != _level.PhoenixFaction))
            {
                AddFactionRequestObjective(faction, targetFaction, request);
            }
        }

        private void Faction_OnZoneBuilt(GeoFaction faction, GeoHavenZone zone)
        {
            // The first matching def wins; if none matches, the title stays null and no objective
            // is added.
            LocalizedTextBind localizedTextBind = null;
            if (zone.Def == MoonlaunchZoneDef)
            {
                localizedTextBind = MoonlaunchObjectiveTitle;
            }
            else if (zone.Def == TWFortressZoneDef)
            {
                localizedTextBind = TWFortressObjectiveTitle;
            }
            else if (zone.Def == LeviathanChamberZoneDef)
            {
                localizedTextBind = LeviathanChamberObjectiveTitle;
            }
            if (localizedTextBind != null)
            {
                // The building faction owns the objective, but it is shown on the Phoenix
                // faction's list.
                PhoenixFaction.AddObjective(new HavenZoneGeoFactionObjective(faction, zone)
                {
                    Title = localizedTextBind
                });
            }
        }

        private void OnSiteMissionStarted(GeoSite site, GeoMission mission)
        {
            // Haven defenses at uninspected sites are skipped here; OnSiteInspectedChanged adds
            // their objective once Phoenix inspects the site.
            if (mission is GeoHavenDefenseMission && mission.Site.GetInspected(PhoenixFaction))
            {
                PhoenixFaction.AddObjective(CreateHavenDefenseMissionObjective(site.Owner, mission));
            }
        }

        private void OnSiteInspectedChanged(GeoSite site, GeoFaction value)
        {
            // Reacts only when Phoenix is the inspecting faction and the site is functioning.
            if (!(value != PhoenixFaction) && site.State == GeoSiteState.Functioning)
            {
                GeoSiteType type = site.Type;
                if (type != GeoSiteType.Haven)
                {
                    if (type != GeoSiteType.AlienBase)
                    {
                        return;
                    }
                    // One objective covers all alien bases, so a second inspected base adds
                    // nothing while one exists.
                    ActiveSitesGeoFactionObjective activeSitesGeoFactionObjective = PhoenixFaction.Objectives.OfType<ActiveSitesGeoFactionObjective>().FirstOrDefault((ActiveSitesGeoFactionObjective o) => o.SiteType == GeoSiteType.AlienBase);
                    if (activeSitesGeoFactionObjective != null)
                    {
                        return;
                    }
                    activeSitesGeoFactionObjective = CreateActiveAlienSitesObjective(PhoenixFaction, GeoSiteType.AlienBase, PhoenixFaction);
                    PhoenixFaction.AddObjective(activeSitesGeoFactionObjective);
                }
                else if (site.ActiveMission is GeoHavenDefenseMission)
                {
                    // Reached for havens: an objective is added only when the active mission is a
                    // haven defense.
                    PhoenixFaction.AddObjective(CreateHavenDefenseMissionObjective(site.Owner, site.ActiveMission));
                }
            }
        }

        private void OnResearchRevealed(ResearchElement research)
        {
            // Research events are filtered to Phoenix's own research elements.
            if (research.Faction != PhoenixFaction)
            {
                return;
            }
            if (research.ResearchDef.Tags.Contains(CriticalPathResearchTag) && research.HasUnlockCounterRequirements)
            {
                bool addObjective = true;
                // Research needing a captured actor is held back until containment exists. When
                // the containment objective completes, OnObjectiveCompleted adds these objectives.
                if (research.GetUnlockRequirements().OfType<CaptureActorResearchRequirement>().Any() && !PhoenixFaction.GameTags.Contains(ContaimentBuildedTag))
                {
                    addObjective = false;
                }
                if (addObjective)
                {
                    PhoenixFaction.AddObjective(CreateResearchRequirementObjective(PhoenixFaction, research));
                }
            }
        }

        private void OnResearchAvailable(ResearchElement research)
        {
            if (research.Faction != PhoenixFaction)
            {
                return;
            }
            // Adds a complete-research objective; this is separate from the requirement objective
            // OnResearchRevealed may have added earlier.
            if (research.ResearchDef.Tags.Contains(CriticalPathResearchTag))
            {
                PhoenixFaction.AddObjective(CreateResearchObjective(PhoenixFaction, research));
            }
        }

        private void OnObjectiveCompleted(GeoFaction controller, GeoFactionObjective objective)
        {
            // Every completed objective of any subscribed faction is removed before any
            // type-specific handling.
            controller.RemoveObjective(objective);
            if (objective is EventGeoFactionObjective)
            {
                foreach (GeoSite site in objective.GetRelatedActors().OfType<GeoSite>())
                {
                    // Clears the diplomatic marker on each site the completed event objective
                    // refers to.
                    site.DiplomaticObjectiveFaction = null;
                }
            }
            if (objective is BuildFacilityGeoFactionObjective && ((BuildFacilityGeoFactionObjective)objective).FacilityDef == ContaimentFacilityDef)
            {
                // Revisits revealed research and adds the capture-based critical-path objectives
                // that OnResearchRevealed skipped for lack of containment.
                foreach (ResearchElement revealedResearch in _level.PhoenixFaction.Research.Revealed)
                {
                    if (revealedResearch.ResearchDef.Tags.Contains(CriticalPathResearchTag) && revealedResearch.HasUnlockCounterRequirements && revealedResearch.GetUnlockRequirements().OfType<CaptureActorResearchRequirement>().Any())
                    {
                        PhoenixFaction.AddObjective(CreateResearchRequirementObjective(PhoenixFaction, revealedResearch));
                    }
                }
                // Set after the loop, so research revealed from now on passes the containment
                // check in OnResearchRevealed directly.
                PhoenixFaction.GameTags.Add(ContaimentBuildedTag);
            }
        }
    }
}
