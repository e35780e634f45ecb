/*
 * Turns the serialized fields of one encounter choice into a GeoFactionReward for a given faction.
 * GenerateFactionReward reads the current GeoLevelController and walks the outcome lists in a
 * fixed order. It copies plain values into the reward and resolves defs, site filters and random
 * picks against the live level. Some steps change the level at once, such as removing, enabling or
 * placing encounters, reactivating sites and clearing objectives; the rest are only recorded on
 * the returned reward. GetRandomSiteForEncounter chooses host sites for placed encounters, and
 * GetRangeForDiplomacyObjective turns a diplomacy score into the search radius for that choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Core;
using Base.UI;
using Base.UI.VideoPlayback;
using Base.Utils;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Levels.Objectives;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewControllers.Modal;
using PhoenixPoint.Home.View.ViewControllers;
using PhoenixPoint.Tactical;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Events {
	/// <summary>
	/// Represents an encounter choice outcome that contains multiple result types.
	/// </summary>
	[System.Serializable]
	public class GeoEventChoiceOutcome
    {
        /// <summary>
        /// Every list starts empty and is only iterated, so an unset list adds nothing to the
        /// reward.
        /// </summary>
        public ResourcePack Resources = new ResourcePack();
        public List<ItemUnit> Items = new List<ItemUnit>();
        public List<OutcomeDiplomacyChange> Diplomacy = new List<OutcomeDiplomacyChange>();
        public List<TacUnitClassDef> Units = new List<TacUnitClassDef>();
        public List<OutcomeSiteTag> RevealSites = new List<OutcomeSiteTag>();
        public List<OutcomeVariableChange> VariablesChange = new List<OutcomeVariableChange>();
        public List<OutcomeEncounterSet> SetEvents = new List<OutcomeEncounterSet>();
        public List<OutcomeNewCharacter> Characters = new List<OutcomeNewCharacter>();
        public List<OutcomeSetDiplomaticObjective> SetDiplomaticObjectives = new List<OutcomeSetDiplomaticObjective>();
        public List<OutcomeDamageZone> DamageZones = new List<OutcomeDamageZone>();
        public List<OutcomeMaxDiplomacyStateChange> SetMaxDiplomacyStates = new List<OutcomeMaxDiplomacyStateChange>();
        /// <summary>
        /// These four lists hold encounter IDs that are resolved through the level's event system,
        /// not through defs.
        /// </summary>
        public List<string> TrackEncounters = new List<string>();
        public List<string> UntrackEncounters = new List<string>();
        public List<string> RemoveEncounters = new List<string>();
        public List<string> ReactiveEncounters = new List<string>();

        public EventTextVariation OutcomeText;
        public string TriggerEncounterID;
        /// <summary>
        /// The "Current" and "All" damage and tiredness values are copied unchanged onto the
        /// reward, which decides who they hit.
        /// </summary>
        public int DamageCurrentAircraft;
        public int TireCurrentSoldiers;
        public int TireAllSoldiers;
        public int DamageCurrentSoldiers;
        public int DamageAllSoldiers;
        public OutcomeStartMission StartMission;
        public int FactionSkillPoints;
        public int HavenPopulationChange;
        public int SDIChange;
		public GeoFactionDef GameOverVictoryFaction;
        /// <summary>
        /// Number of havens to choose for alien attacks; zero or less skips the step.
        /// </summary>
        public int SpawnAlienHavenAttacksNearPalace;
        public bool ConvertSiteToPhoenixBase;
        public VideoPlaybackSourceDef Cinematic;
        public bool ReEneableEvent;

        /// <summary>
        /// Builds the reward. Several branches read context.Site without a null check: haven-party
        /// diplomacy, reveal ordering, population change and zone damage. Outcomes using those
        /// branches therefore need a site in the context.
        /// </summary>
        public GeoFactionReward GenerateFactionReward(GeoFaction faction, GeoscapeEventContext context, string eventID)
        {
			var level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

            var reward = new GeoFactionReward();
            reward.Reason = "Encounter";
            if(GameOverVictoryFaction!= null) {
                reward.GameOverVictoryFaction = level.GetFaction(GameOverVictoryFaction);
            }
			// The analytics client is told about the outcome's resource pack as configured,
			// separately from whatever the reward later does with it.
			reward.Resources.AddRange(Resources);

			AmplitudeWebClient client = AmplitudeWebClient.Instance;
			if (client.Enabled)
				client.OnResourcesChanged(Resources, "Encounter");

			reward.Items.AddItems(Items.Select(item => new GeoItem(item)));
            if (!string.IsNullOrEmpty(TriggerEncounterID))
                reward.TriggerEncounterID = TriggerEncounterID;

            reward.ConvertSiteToPhoenixBase = ConvertSiteToPhoenixBase;

			// Removal acts on the level immediately: the hosting site loses its encounter. If
			// another faction had marked that site as a diplomatic objective, that faction's
			// objective toward this faction is cleared too.
			foreach (var eventIdToRemove in RemoveEncounters)
            {
                var eventToRemove = level.EventSystem.FindEventLocation(eventIdToRemove);
                if(eventToRemove != null)
                {
                    eventToRemove.EncounterID = null;
                    if (eventToRemove.DiplomaticObjectiveFaction != null) 
                    {
                        eventToRemove.DiplomaticObjectiveFaction.Diplomacy.SetDiplomacyObjective(faction, null, null, null);
                    }
                }
            }

            // Only the first tracked objective with a matching EventID is removed. Its related
            // sites then lose their objective-faction mark.
            foreach (var eventId in UntrackEncounters)
            {
                var objective = faction.Objectives.OfType<EventGeoFactionObjective>().FirstOrDefault(trackedObjective => trackedObjective.EventID == eventId);
                if (objective != null) {
                    faction.RemoveObjective(objective);
                    foreach (var geoSite in objective.GetRelatedActors().OfType<GeoSite>()) {
                        geoSite.DiplomaticObjectiveFaction = null;
                    }
                }
            }

            foreach(var diplomacyChange in Diplomacy)
            {
                // A null target faction is passed through to the reward as "no specific target".
                IDiplomaticParty party, targetFaction = null;
                if(diplomacyChange.PartyType == OutcomeDiplomacyChange.ChangeTarget.Faction)
                {
					party = level.GetFaction(diplomacyChange.PartyFaction);
				}
                else
                {
                    // Any party type other than Faction means the leader of the context site's
                    // haven, so the context site must carry a GeoHaven component.
                    party = context.Site.GetComponent<GeoHaven>().Leader;
				}

                if(diplomacyChange.TargetFaction != null)
                {
					targetFaction = level.GetFaction(diplomacyChange.TargetFaction);
				}

                reward.Diplomacy.Add(new RewardDiplomacyChange(party, targetFaction, diplomacyChange.Value));

                if (diplomacyChange.PartyType == OutcomeDiplomacyChange.ChangeTarget.Faction)
                {
                    // Reputation telemetry is only sent for faction parties whose change is
                    // untargeted or aimed at the viewer faction.
                    if (targetFaction == null || targetFaction == level.ViewerFaction)
                    {
                        GeoMission.SendOnReputationChangeTelemetryEvent(party as GeoFaction, diplomacyChange.Value, "Encounter");
                    }
				}
			}

            foreach (var unit in Units)
            {
                // Units are created for the context's triggering faction, which may differ from
                // the faction receiving the reward.
                var geoUnit = level.CreateCharacterFromClass(unit, context.TriggeringFaction);
                reward.Units.Add(geoUnit);
            }

            foreach(var revealSite in RevealSites)
            {
                IEnumerable<GeoSite> sites = null;
                if (revealSite.Type == GeoSiteType.None)
                {
					sites = level.Map.ActiveSites;
                }
                else
                {
                    // Site types other than None, which stands for all active sites, only consider
                    // sites that are still functioning. Later filters narrow that set, and the
                    // nearest sites to the encounter are taken first.
                    sites = level.Map.SitesByType[revealSite.Type].Where(p => p.State == GeoSiteState.Functioning);
                }

                if (revealSite.UndiscoveredOnly)
                {
                    sites = sites.Where(p => !p.GetInspected(context.TriggeringFaction));
				}

                if (revealSite.Owner != null)
                {
                    // Compares the owner's def, so any live faction built from that def matches.
                    sites = sites.Where(p => p.Owner.Def == revealSite.Owner);
				}

                if (!Global.IsNullOrEmpty(revealSite.SiteTag))
                {
                    sites = sites.Where(p => p.SiteTags.Contains(revealSite.SiteTag));
				}

                // Matches are sorted by distance from the encounter site and the first Count are
                // revealed. For example, Count 3 with two matches reveals both, and a Count of
                // zero or less reveals none.
                var filteredSites = sites.OrderBy(p => GeoMap.Distance(context.Site, p)).ToArray();
                if(filteredSites.Length > 0)
                {
                    var count = Math.Min(revealSite.Count, filteredSites.Length);
					for (int i = 0; i < count; i++)
					{
						var site = filteredSites[i];
						reward.RevealedSites.Add(site);
					}
				}
            }

            foreach(var variableChange in VariablesChange)
            {
                // The random value is drawn here. In add mode it is summed with the variable's
                // current value, so a draw of 5 on a variable at 10 stores 15, while set mode
                // stores 5. The variable itself is only written when the reward is applied.
                var value = variableChange.Value.RandomValue();
                if(!variableChange.IsSetOperation)
                {
                    value += level.EventSystem.GetVariable(variableChange.VariableName);
                }

                reward.VariablesChange.Add(new KeyValuePair<string, int>(variableChange.VariableName, value));
            }

            foreach(var reactiveEvent in ReactiveEncounters)
            {
                // Enabling happens immediately. A site already hosting the event is reactivated if
                // it is not functioning, so the event can be reached.
                level.EventSystem.EnableGeoscapeEvent(reactiveEvent);

                var reactiveSite = level.EventSystem.FindEventLocation(reactiveEvent);
                if (reactiveSite != null && reactiveSite.State != GeoSiteState.Functioning)
                {
                    reactiveSite.ActivateSite();
				}
            }

            foreach (var setEvent in SetEvents)
            {
                var site = context.Site;
                // The search centre is either the encounter site or the Phoenix starting base. The
                // same site serves as context and range reference, so it is excluded from the
                // candidates.
                if(setEvent.NearPhoenixBase)
                {
                    site = level.PhoenixFaction.StartingBase;
                }

                var contextSite = GetRandomSiteForEncounter(level, setEvent.EventID, site, setEvent.Distance, site, setEvent.NearestSite);
                // No valid site means this entry is skipped; the helper has already logged the
                // error.
                if (contextSite == null)
                    continue;

                // Destroyed exploration sites are revived before receiving the event, and every
                // placed site is also revealed through the reward.
                if (contextSite.Type == GeoSiteType.Exploration && contextSite.State == GeoSiteState.Destroyed)
                {
                    contextSite.ActivateSite();
                }

                level.EventSystem.SetEventForSite(contextSite, setEvent.EventID);
                reward.RevealedSites.Add(contextSite);
            }

            foreach (var newChar in Characters)
            {
                // Without a context site, characters are generated for the neutral faction.
                var contextFaction = context.Site?.Owner ?? level.NeutralFaction;
				var identity = level.CharacterGenerator.GenerateRandomSoldierIdentity(contextFaction, new RandomIdentityOptions()
				{
					Sex = newChar.Sex,
					UseCustomSoldiers = true
				});

                // Elite recruits are allowed unless the context site's haven zone stats forbid
                // them. When there is no site or no haven the value defaults to true.
                bool canGenerateEliteUnit = context.Site?.GetComponent<GeoHaven>()?.ZonesStats.CanGenerateEliteRecruit ?? true;
                var charClass = newChar.ClassTagDef ?? level.CharacterGenerator.GetRandomFactionCharacterClass(contextFaction, true, canGenerateEliteUnit);

                var newLevel = level.CharacterGenerator.GenerateCustomCharacter(contextFaction, charClass, identity);
                // The level is applied after generation, so the character is created at its
                // default level and then set to the requested one.
                newLevel.Progression.LevelProgression.SetLevel(newChar.Level);
                reward.Units.Add(newLevel);
            }

            reward.AddAircraftDamage = DamageCurrentAircraft;
            reward.AddSoldiersDamage = DamageCurrentSoldiers;
            reward.AddSoldiersTiredness = TireCurrentSoldiers;
            reward.AddAllSoldiersDamage = DamageAllSoldiers;
            reward.AddAllSoldiersTiredness = TireAllSoldiers;
            reward.FactionSkillPoints = FactionSkillPoints;
            reward.SDIChange = SDIChange;

			// A mission is started only when a mission type def is set. The current eventID is
			// kept with it.
			if (StartMission != null && StartMission.MissionTypeDef != null)
            {
                reward.StartMission = new RewardStartCustomMission()
                {
                    LostEventID = StartMission.LostEventID,
                    WonEventID = StartMission.WonEventID,
                    MissionTypeDef = StartMission.MissionTypeDef,
                    KeepEventID = eventID // Lost/Won eventID could be null if we want to manually trigger the end of the mission
                };
            }

			if (Cinematic != null)
            {
                reward.Cinematic = Cinematic;
            }

            foreach (var objective in SetDiplomaticObjectives)
            {
                // A null EventID skips the entry entirely, while an empty one falls to the else
                // branch and clears the faction's existing objective with withFaction.
                if (objective.EventID == null)
                    continue;

                GeoSite objectiveSite = null;
                var withFaction = level.GetFaction(objective.WithFaction);

                GeoscapeEventData eventData;
                if (!string.IsNullOrEmpty(objective.EventID))
                {
                    // The search radius grows with withFaction's diplomacy toward the triggering
                    // faction. The origin is the first Phoenix base's site or the faction's first
                    // site, so the faction must own at least one.
                    var range = GetRangeForDiplomacyObjective(level, context, withFaction);
                    var originSite = faction is GeoPhoenixFaction geoPhoenixFaction ? geoPhoenixFaction.Bases.First().Site : faction.Sites.First();

					// Unlike SetEvents, this passes the context site as a valid candidate and uses
					// random choice within range rather than nearest.
					objectiveSite = GetRandomSiteForEncounter(level, objective.EventID, context.Site, range, originSite, false, false);
                    if (objectiveSite == null)
                        continue;

                    level.EventSystem.SetEventForSite(objectiveSite, objective.EventID);
                    eventData = level.EventSystem.GetEventByID(objective.EventID, false).GeoscapeEventData;
                }
                else
                {
                    withFaction.Diplomacy.SetDiplomacyObjective(faction, null, null, null);
                    continue;
                }

                reward.SetDiplomaticObjectives.Add(new RewardSetDiplomaticObjective()
                    {
                        Title = eventData.Title, 
                        Description = eventData.Summary,
                        PointOfInterest = objectiveSite,
                        WithFaction = objective.WithFaction
                    });
            }

            if (HavenPopulationChange != 0)
            {
				// Population changes are only allowed on haven sites; any other site type throws
				// before the reward is touched.
				if (context.Site.Type != GeoSiteType.Haven)
                {
                    throw new Exception("Trying to change population to a site that is not haven!");
				}
                reward.ChangeHavenPopulation.Add(
                    new KeyValuePair<GeoHaven, int>(context.Site.GetComponent<GeoHaven>(), HavenPopulationChange));
            }

            if (SetMaxDiplomacyStates.Any())
            {
                foreach (var setState in SetMaxDiplomacyStates)
                {
                    // Each state change also queues an objective entry for that faction with no
                    // title, description or site.
                    reward.SetMaxDiplomacyState.Add(new RewardMaxDiplomacyStateChange
                    {
                        State = setState.State,
                        Faction = level.GetFaction(setState.FacionDef)
                    });
                    reward.SetDiplomaticObjectives.Add(
                        new RewardSetDiplomaticObjective()
                        {
                            PointOfInterest = null, 
                            WithFaction = setState.FacionDef,
                            Description = null,
                            Title = null,
                        });
                }
            }

            if (DamageZones.Any())
            {
                // Zone damage needs a haven context site and throws otherwise.
                if (context.Site.Type != GeoSiteType.Haven)
                {
                    throw new Exception("Trying to change population to a site that is not haven!");
                }
                var havenData = context.Site.GetComponent<GeoHaven>();
                foreach (var zoneData in DamageZones)
                {
                    // The keyword is lowercased before matching, so zone def keywords are expected
                    // in lowercase.
                    var damagedZoneKeyword = zoneData.ZoneKeyword.ToLowerInvariant();
                    var zones = havenData.Zones.Where(z => z.Def.Keywords.Contains(damagedZoneKeyword));
                    foreach (var zone in zones)
                    {
                        // Damage is a percentage of the zone's maximum health, rounded; 30 percent
                        // of a 250-health zone gives 75.
                        var damageAmount = Mathf.RoundToInt(zone.Health.Max * zoneData.DamagePercentage / 100);
                        var existingData = reward.DamageZones.FirstOrDefault(s => s.Key == zone);
                        // A missing entry comes back as a default pair with a null key. Several
                        // entries hitting the same zone are summed, so two 30 percent entries on
                        // that zone record 150.
                        if (existingData.Key != null)
                        {
                            reward.DamageZones.Remove(existingData);
                            existingData = new KeyValuePair<GeoHavenZone, int>(zone,
                                existingData.Value + damageAmount);
                        }
                        else
                        {
                            existingData = new KeyValuePair<GeoHavenZone, int>(zone, damageAmount);
                        }

                        reward.DamageZones.Add(existingData);
                    }
                }
            }

            if (SpawnAlienHavenAttacksNearPalace > 0)
            {
                var palace = level.AlienFaction.Bases.FirstOrDefault(b => b.IsPalace);
                if (palace != null)
                {
                    // Candidates are havens the alien faction can attack, split into those this
                    // faction has inspected and the rest.
                    var attackableHavens = level.Map.SitesByType[GeoSiteType.Haven].ToList();
                    attackableHavens.RemoveAll(h => !level.AlienFaction.CanSiteBeAttacked(h));
                    var visibleHavens = attackableHavens.Where(s => s.GetInspected(faction)).ToList();
                    attackableHavens.RemoveAll(h => visibleHavens.Contains(h));

                    var selectedHavens = new List<GeoSite>();
                    // Inspected havens are picked at random first and uninspected ones only fill
                    // the remainder. For example, a request of 3 with two inspected and five other
                    // havens takes both inspected havens plus one random other. Fewer exist than
                    // requested means all are taken.
                    while (visibleHavens.Count > 0 && selectedHavens.Count != SpawnAlienHavenAttacksNearPalace)
                    {
	                    var pickedHaven = visibleHavens.GetRandomElement();
	                    selectedHavens.Add(pickedHaven);
	                    visibleHavens.Remove(pickedHaven);
                    }
                    while (attackableHavens.Count > 0 && selectedHavens.Count != SpawnAlienHavenAttacksNearPalace)
                    {
	                    var pickedHaven = attackableHavens.GetRandomElement();
	                    selectedHavens.Add(pickedHaven);
	                    attackableHavens.Remove(pickedHaven);
                    }

                    foreach (var sortedHaven in selectedHavens) {
	                    reward.AlienAttackHavens.Add(sortedHaven);
					}
				}
                else
                {
                    Debug.LogError("Cannot spawn alien haven attacks because there is no palace!");
                }
            }

            foreach (var encounterId in TrackEncounters)
            {
                var eventData = level.EventSystem.GetEventByID(encounterId, false);
                var ownerFaction = faction;

                // Encounter IDs with this prefix give the objective to the neutral faction
                // instead. Their sites are still marked with the reward's faction below.
                if (encounterId.StartsWith("BCR"))
                {
                    ownerFaction = level.NeutralFaction;
                }
                
                // Title and summary come from the event's data, so each tracked ID must resolve to
                // a known event.
                var eventObjective = new EventGeoFactionObjective(ownerFaction, encounterId)
                {
                    Title = eventData.GeoscapeEventData.Title,
                    Description = eventData.GeoscapeEventData.Summary,
                };
                reward.GiveObjectives.Add(eventObjective);

                foreach (var geoSite in eventObjective.GetRelatedActors().OfType<GeoSite>())
                {
                    geoSite.DiplomaticObjectiveFaction = faction;
                }
            }

            return reward;
        }  

        /// <summary>
        /// Picks a host site for an encounter from the event system's valid sites. It returns null
        /// and logs an error when none remain.
        /// </summary>
        private GeoSite GetRandomSiteForEncounter(GeoLevelController level, string encounterID, GeoSite contextSite, EarthUnits range, GeoActor rangeReference, bool nearestSite = false, bool removeCurrent = true)
        {
	        var sites = level.EventSystem.GetValidSitesForEvent(encounterID).ToList();
			if (removeCurrent)
	        {
		        // The context site is dropped unless removeCurrent is false.
		        sites.Remove(contextSite);
			}

	        if (sites.Count == 0)
	        {
		        Debug.LogError($"No valid site found for adding event '{encounterID}'");
		        return null;
	        }

	        if (nearestSite)
	        {
		        // Nearest mode measures from contextSite, not from rangeReference, and ignores
		        // range.
		        return sites.OrderBy(s => GeoMap.Distance(s, contextSite)).First();
	        }

	        // The range filter only applies for a positive range and a reference actor. If no
	        // candidate lies within it, every candidate stays eligible instead of failing.
	        if (range > EarthUnits.Zero && rangeReference != null)
	        {
		        var sitesInRange = sites.Where(s => GeoMap.Distance(rangeReference, s) <= range).ToList();
		        if (sitesInRange.Count > 0)
		        {
			        sites = sitesInRange;
		        }
			}

	        return sites.GetRandomElement();
        }

        /// <summary>
        /// Returns the diplomacy score times the event system's range scale, so a score of 20 gives
        /// twenty times the scale. A score of zero or below returns zero, which turns off range
        /// filtering in GetRandomSiteForEncounter.
        /// </summary>
        private EarthUnits GetRangeForDiplomacyObjective(GeoLevelController level,
	        GeoscapeEventContext context, GeoFaction diplomacyFaction)
        {
	        int diplomacyScore = diplomacyFaction.Diplomacy.GetDiplomacy(context.TriggeringFaction);
	        return diplomacyScore > 0
		        ? new EarthUnits(diplomacyScore * level.EventSystem.DiplomacyObjectiveSitePickupRangeScale)
		        : EarthUnits.Zero;
        }
    }
}
