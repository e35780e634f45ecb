/*
 * Turns game signals into story encounters on the strategic map. Faction, alien and variable
 * signals are sent by name through the shared EventusManager, which hands each one back to
 * OnGeoscapeEvent. OnGeoscapeEvent checks suppression, whether the event has already fired, site
 * inspection and the event's conditions, then marks the event as fired and raises
 * GeoscapeEventRaised. Separately, Phoenix's first visit to a site gives it an encounter: a
 * pending priority event if one fits, otherwise a random roll, with an ambush or filler event as
 * the fallback for empty exploration sites. Custom variables, the fired list and the suppression
 * flag are copied into InstanceData by RecordInstanceData and read back in OnLevelStart; console
 * commands inspect and drive all of this by hand.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Eventus;
using Base.Serialization.General;
using Base.Utils.GameConsole;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Events.Conditions;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Events.Eventus.Filters;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace PhoenixPoint.Geoscape.Events
{
	/// <summary>
	/// A component on the same object as GeoLevelController and GeoMap, which it looks up with
	/// GetComponent. Awake registers with the dispatcher; OnLevelStart must run before any lookup,
	/// because _events and _level stay null until then.
	/// </summary>
	public class GeoscapeEventSystem : MonoBehaviour, IValidated
	{
		/// <summary>
		/// Wires up listeners, loads the event definitions, restores saved state and builds the
		/// pending priority list, in that order.
		/// </summary>
		public void OnLevelStart()
		{
			this._level = base.GetComponent<GeoLevelController>();
			// The system listens to its own VariableSet, so each SetVariable call also raises a
			// VariableChanged dispatch.
			this.VariableSet += this.GeoscapeEventSystem_VariableSet;
			foreach (GeoFaction f in this._level.Factions)
			{
				f.VehicleVisitedSite += this.Faction_VehicleVisitedSite;
				f.ResearchCompletedEventHandler += this.Faction_ResearchCompleted;
				f.OnHavenZoneCompleted += this.Faction_HavenZoneCompleted;
				f.Diplomacy.OnDiplomacyChanged += this.Faction_DiplomacyChanged;
			}
			// First-visit encounter assignment is hooked only on the Phoenix faction; other
			// factions' visits raise only SiteVisited.
			this._level.PhoenixFaction.OnSiteFirstTimeVisitEventHandler += new GeoFaction.FactionControllerSiteEventHandler(this.PhoenixFaction_OnSiteFirstTimeVisited);
			this._level.AlienFaction.SDIChanged += new GeoAlienFaction.SDIChangedHandler(this.AlienFaction_SDIChanged);
			// Definitions with a null or empty EventID are dropped, so they can never be found,
			// assigned or triggered.
			this._events = (from e in GameUtl.GameComponent<DefRepository>().GetAllDefs<GeoscapeEventDef>()
			where !string.IsNullOrEmpty(e.EventID)
			select e).ToList<GeoscapeEventDef>();
			// The fired list is restored before the priority list is built, because that loop
			// skips events already fired.
			if (this.InstanceData != null)
			{
				this._customVariables.Clear();
				Global.AddRange<KeyValuePair<string, int>>(this._customVariables, this.InstanceData.CustomVariables);
				this._triggeredEvents.Clear();
				this._triggeredEvents.AddRange(this.InstanceData.TriggeredEncounters);
				this.SuppressEvents = this.InstanceData.SupressEvents;
			}
			// A priority event stays pending only if its ID is in the fired list, has a
			// definition, and is not already the EncounterID of an active site. This keeps a
			// reload from placing it a second time.
			this._remainingPriorityEvents.Clear();
			string[] prioritySiteEvents = this.PrioritySiteEvents;
			for (int i = 0; i < prioritySiteEvents.Length; i++)
			{
				string id = prioritySiteEvents[i];
				if (!this._triggeredEvents.Contains(id))
				{
					GeoscapeEventDef eventByID = this.GetEventByID(id, true);
					if (!(eventByID == null) && !this._level.Map.ActiveSites.Any((GeoSite s) => s.EncounterID == id))
					{
						this._remainingPriorityEvents.Add(eventByID);
					}
				}
			}
		}
		/// <summary>
		/// Editor check that logs an error for each problem and never throws. It returns early when
		/// no DefRepository component exists.
		/// </summary>
		public void ValidateObject()
		{
			DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
			if (defRepository == null)
			{
				return;
			}
			List<GeoscapeEventDef> eventDefs = (from e in defRepository.GetAllDefs<GeoscapeEventDef>()
			where !string.IsNullOrEmpty(e.EventID)
			select e).ToList<GeoscapeEventDef>();
			IEnumerable<ResearchDef> allDefs = defRepository.GetAllDefs<ResearchDef>();
			using (List<GeoscapeEventDef>.Enumerator enumerator = eventDefs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GeoscapeEventDef ev = enumerator.Current;
					// Each copy of a duplicated ID logs its own error with the total count. For
					// example, three definitions sharing one ID produce three errors, each
					// reporting 3.
					if ((from c in eventDefs
					where c.EventID == ev.EventID
					select c).Count<GeoscapeEventDef>() > 1)
					{
						int duplicateCount = (from c in eventDefs
						where c.EventID == ev.EventID
						select c).Count<GeoscapeEventDef>();
						Debug.LogError("Duplicated geoscape events with id '" + ev.EventID + "': " + string.Join(", ", new object[]
						{
							duplicateCount
						}));
					}
					// Research filters are checked only for events that list ResearchCompleted.
					// Research IDs in faction conditions and choice requirements are checked for
					// every event.
					if (ev.EventTypes.Contains(GeoscapeEventType.ResearchCompleted))
					{
						using (IEnumerator<GeoResearchEventFilterDef> filterEnumerator = ev.ResearchFilters.GetEnumerator())
						{
							while (filterEnumerator.MoveNext())
							{
								GeoResearchEventFilterDef filter = filterEnumerator.Current;
								if (!string.IsNullOrEmpty(filter.ResearchID) && !allDefs.Any((ResearchDef r) => r.Id == filter.ResearchID))
								{
									Debug.LogError("Geoscape Event '" + ev.name + "' has a filter that has invalid research id '" + filter.ResearchID + "'");
								}
							}
						}
					}
					using (IEnumerator<FactionConditionDef> conditionEnumerator = ev.GeoscapeEventData.Conditions.OfType<FactionConditionDef>().GetEnumerator())
					{
						while (conditionEnumerator.MoveNext())
						{
							FactionConditionDef condition = conditionEnumerator.Current;
							if (!string.IsNullOrEmpty(condition.CompletedResearchID) && !allDefs.Any((ResearchDef r) => r.Id == condition.CompletedResearchID))
							{
								Debug.LogError(string.Concat(new string[]
								{
									"Geoscape Event '",
									ev.name,
									"' has condition '",
									condition.name,
									"' that has invalid research id '",
									condition.CompletedResearchID,
									"'"
								}));
							}
						}
					}
					using (IEnumerator<GeoEventChoiceRequirements> requirementEnumerator = (from c in ev.GeoscapeEventData.Choices
					select c.Requirments).GetEnumerator())
					{
						while (requirementEnumerator.MoveNext())
						{
							GeoEventChoiceRequirements requirement = requirementEnumerator.Current;
							if (!string.IsNullOrEmpty(requirement.CompletedResearchID) && !allDefs.Any((ResearchDef r) => r.Id == requirement.CompletedResearchID))
							{
								Debug.LogError(string.Concat(new string[]
								{
									"Geoscape Event '",
									ev.name,
									"' has requirement  that has invalid research id '",
									requirement.CompletedResearchID,
									"'"
								}));
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Gathers the distinct site types named by the event's site filters, then joins, per type,
		/// the map's sites of that type that the definition accepts with no visiting faction. The
		/// result is lazy: the filtering runs when the caller enumerates it, and an unknown ID
		/// throws.
		/// </summary>
		public IEnumerable<GeoSite> GetValidSitesForEvent(string eventID)
		{
			GeoscapeEventDef eventDef = this.GetEventByID(eventID, false);
			IEnumerable<GeoSiteType> siteTypes = (from f in eventDef.SiteFilters
			select f.SiteType).Distinct<GeoSiteType>();
			IEnumerable<GeoSite> validSites = Enumerable.Empty<GeoSite>();
			foreach (GeoSiteType type in siteTypes)
			{
				IEnumerable<GeoSite> sitesOfType = from s in base.GetComponent<GeoMap>().SitesByType[type]
				where eventDef.CanBeAssignedToSite(s, null)
				select s;
				validSites = validSites.Concat(sitesOfType);
			}
			return validSites;
		}
		/// <summary>
		/// Returns the first active site whose EncounterID matches, or null.
		/// </summary>
		public GeoSite FindEventLocation(string eventID)
		{
			return base.GetComponent<GeoMap>().ActiveSites.FirstOrDefault((GeoSite s) => s.EncounterID == eventID);
		}
		/// <summary>
		/// Also removes the event from the fired list so it can fire again at its new site.
		/// Exploration sites are activated as well.
		/// </summary>
		public void SetEventForSite(GeoSite site, string eventID)
		{
			site.EncounterID = eventID;
			this.EnableGeoscapeEvent(eventID);
			if (site.Type == GeoSiteType.Exploration)
			{
				site.ActivateSite();
			}
		}
		/// <summary>
		/// The value is stored before VariableSet is raised, so conditions evaluated during the
		/// VariableChanged dispatch read the new value.
		/// </summary>
		public void SetVariable(string variable, int value)
		{
			if (this._customVariables.ContainsKey(variable))
			{
				this._customVariables[variable] = value;
			}
			else
			{
				this._customVariables.Add(variable, value);
			}
			if (this.VariableSet != null)
			{
				this.VariableSet(variable, value);
			}
			Debug.Log(string.Format("Geoscape Event variable '{0}' set to {1}", variable, value), this);
		}
		/// <summary>
		/// A variable that has never been set reads as 0.
		/// </summary>
		public int GetVariable(string variable)
		{
			int result = 0;
			this._customVariables.TryGetValue(variable, out result);
			return result;
		}
		/// <summary>
		/// Linear search that returns the first match, so with duplicate IDs the earlier definition
		/// wins. With canFail false a missing ID throws ArgumentException instead of returning
		/// null.
		/// </summary>
		public GeoscapeEventDef GetEventByID(string eventID, bool canFail = false)
		{
			GeoscapeEventDef geoscapeEventDef = this._events.FirstOrDefault((GeoscapeEventDef e) => e.EventID == eventID);
			if (!canFail && geoscapeEventDef == null)
			{
				throw new ArgumentException("Event with ID '" + eventID + "' was not found!");
			}
			return geoscapeEventDef;
		}
		public List<string> GetEventIDs()
		{
			List<string> eventIDs = new List<string>();
			foreach (GeoscapeEventDef geoscapeEventDef in this._events)
			{
				eventIDs.Add(geoscapeEventDef.EventID);
			}
			return eventIDs;
		}
		/// <summary>
		/// "Triggered" means the ID is in the fired list, which DisableGeoscapeEvent adds to and
		/// EnableGeoscapeEvent removes from. A null or empty ID always counts as not triggered.
		/// </summary>
		public bool IsEventTriggered(string eventId)
		{
			return !string.IsNullOrEmpty(eventId) && this._triggeredEvents.Contains(eventId);
		}
		/// <summary>
		/// Re-enables the event, then sends it through the normal checks, so suppression, site
		/// inspection and conditions still apply. An unknown ID is logged rather than thrown.
		/// </summary>
		public void TriggerGeoscapeEvent(string eventId, GeoscapeEventContext context)
		{
			GeoscapeEventDef geoscapeEventDef = this._events.FirstOrDefault((GeoscapeEventDef e) => e.EventID == eventId);
			if (geoscapeEventDef == null)
			{
				Debug.LogError("Event with id '" + eventId + "' not found!");
				return;
			}
			this.EnableGeoscapeEvent(eventId);
			this.OnGeoscapeEvent(geoscapeEventDef.GeoscapeEventData, context);
		}
		public void EnableGeoscapeEvent(string eventId)
		{
			this._triggeredEvents.Remove(eventId);
		}
		public void DisableGeoscapeEvent(string eventId)
		{
			// Adds the ID only if it is absent, so repeated disables leave a single entry.
			Global.AddNotContained<string>(this._triggeredEvents, eventId);
		}
		/// <summary>
		/// Appends to outEvents without clearing it, so the caller supplies an empty list. Events
		/// already fired are skipped. With onlyAssignable set, only definitions flagged
		/// CanBeAssigned are considered.
		/// </summary>
		public void GetValidEventsForSite(GeoSite site, GeoFaction visitngFaction, List<GeoscapeEventDef> outEvents, bool onlyAssignable = false)
		{
			foreach (GeoscapeEventDef geoscapeEventDef in this._events)
			{
				if (!onlyAssignable || geoscapeEventDef.CanBeAssigned)
				{
					if (!this._triggeredEvents.Contains(geoscapeEventDef.EventID) && geoscapeEventDef.CanBeAssignedToSite(site, visitngFaction))
					{
						outEvents.Add(geoscapeEventDef);
					}
				}
			}
		}
		/// <summary>
		/// Returns the first pending priority event, in PrioritySiteEvents order, that accepts this
		/// site and faction, or null. The match is not removed here; the caller removes it.
		/// </summary>
		public GeoscapeEventDef GetPriorityEventForSite(GeoSite site, GeoFaction controller)
		{
			this._scratchEventsList.Clear();
			foreach (GeoscapeEventDef geoscapeEventDef in this._remainingPriorityEvents)
			{
				if (geoscapeEventDef.CanBeAssignedToSite(site, controller))
				{
					return geoscapeEventDef;
				}
			}
			return null;
		}
		private void Faction_VehicleVisitedSite(GeoFaction controller, GeoVehicle vehicle)
		{
			// A vehicle that still has a FinalDestination is only passing through, so SiteVisited
			// is raised only when it has no further destination.
			if (vehicle.FinalDestination != null)
			{
				return;
			}
			string eventName = GeoscapeEventDef.GetEventName(GeoscapeEventType.SiteVisited);
			this._eventus.RaiseEvent(eventName, new GeoscapeEventContext(vehicle.CurrentSite, controller, vehicle), null);
		}
		private void AlienFaction_SDIChanged(int oldValue, int newValue, int modification)
		{
			string eventName = GeoscapeEventDef.GetEventName(GeoscapeEventType.SDIChanged);
			this._eventus.RaiseEvent(eventName, new GeoscapeEventContext(this._level.AlienFaction, this._level.ViewerFaction), null);
		}
		/// <summary>
		/// Runs on Phoenix's first visit. A site that already has an EncounterID keeps it and goes
		/// straight to the exploration fallback check.
		/// </summary>
		private void PhoenixFaction_OnSiteFirstTimeVisited(GeoFaction controller, GeoSite site)
		{
			if (site.EncounterID == null)
			{
				// An exploration site with any site tags gets no encounter and no fallback; the
				// method exits here.
				if (site.Type == GeoSiteType.Exploration && site.SiteTags.Count > 0)
				{
					return;
				}
				GeoscapeEventDef priorityEventForSite = this.GetPriorityEventForSite(site, controller);
				if (priorityEventForSite != null)
				{
					// A matched priority event is taken off the pending list so no other site can
					// receive it.
					site.EncounterID = priorityEventForSite.EventID;
					this._remainingPriorityEvents.Remove(priorityEventForSite);
				}
				else
				{
					// Range(0, 100) returns an integer from 0 to 99. With a chance of 35, rolls 0
					// to 34 succeed, which is exactly 35 percent; a chance of 0 never succeeds and
					// 100 always does.
					int encounterRoll = UnityEngine.Random.Range(0, 100);
					int encounterChance = (site.Type == GeoSiteType.Exploration) ? this.ExplorationSiteEncounterChance : this.SiteEncounterChance;
					if (encounterRoll < encounterChance)
					{
						this._scratchEventsList.Clear();
						this.GetValidEventsForSite(site, controller, this._scratchEventsList, true);
						if (this._scratchEventsList.Count > 0)
						{
							// Only assignable events that have not fired and that accept this site
							// and faction take part in the draw.
							site.EncounterID = this._scratchEventsList.GetRandomElement<GeoscapeEventDef>().EventID;
						}
					}
				}
			}
			// An exploration site still without an encounter or a mission gets a second roll: an
			// alien ambush mission, or else a random filler event from EmptyExplorationEventIds.
			if (site.EncounterID == null && site.Type == GeoSiteType.Exploration && site.ActiveMission == null)
			{
				if (UnityEngine.Random.Range(0, 100) < this.ExplorationAmbushChance)
				{
					site.CreateAmbushMission(this._level.AlienFaction);
					return;
				}
				if (site.EncounterID == null)
				{
					string encounterID = this.EmptyExplorationEventIds.GetRandomElement<string>();
					this.SetEventForSite(site, encounterID);
				}
			}
		}
		private void Faction_ResearchCompleted(GeoFaction controller, ResearchElement research)
		{
			string eventName = GeoscapeEventDef.GetEventName(GeoscapeEventType.ResearchCompleted);
			this._eventus.RaiseEvent(eventName, new GeoscapeEventContext(controller, research), null);
		}
		private void Faction_HavenZoneCompleted(GeoFaction controller, GeoHaven haven, GeoHavenZone zone)
		{
			string eventName = GeoscapeEventDef.GetEventName(GeoscapeEventType.HavenZoneCompleted);
			this._eventus.RaiseEvent(eventName, new GeoscapeEventContext(haven, zone), null);
		}
		/// <summary>
		/// Only relations whose other party is a PPFactionDef are reported. The context receives
		/// the other party's faction first and the owning party's faction second.
		/// </summary>
		private void Faction_DiplomacyChanged(IDiplomaticPartyKey party, PartyDiplomacy.Relation relation)
		{
			PPFactionDef fromFactionDef = relation.WithParty as PPFactionDef;
			if (fromFactionDef == null)
			{
				return;
			}
			GeoFaction fromFaction = this._level.GetFaction((PPFactionDef)party, false);
			GeoFaction toFaction = this._level.GetFaction(fromFactionDef, false);
			string eventName = GeoscapeEventDef.GetEventName(GeoscapeEventType.DiplomacyChanged);
			this._eventus.RaiseEvent(eventName, new GeoscapeEventContext(toFaction, fromFaction), null);
		}
		private void GeoscapeEventSystem_VariableSet(string variable, int value)
		{
			string eventName = GeoscapeEventDef.GetEventName(GeoscapeEventType.VariableChanged);
			this._eventus.RaiseEvent(eventName, new GeoscapeEventContext(variable), null);
		}
		/// <summary>
		/// Registers OnGeoscapeEvent as the dispatcher's handler for every GeoscapeEventData. All
		/// events raised by name from this class come back through that method.
		/// </summary>
		private void Awake()
		{
			this._eventus = GameUtl.GameComponent<EventusManager>();
			this._eventus.RegisterHandler(typeof(GeoscapeEventData), new EventusManager.EventusHandler(this.OnGeoscapeEvent));
		}
		/// <summary>
		/// Unregisters with a new delegate built from the same method and instance; delegates that
		/// match this way compare equal.
		/// </summary>
		private void OnDestroy()
		{
			if (this._eventus != null)
			{
				this._eventus.UnregisterHandler(typeof(GeoscapeEventData), new EventusManager.EventusHandler(this.OnGeoscapeEvent));
			}
		}
		/// <summary>
		/// The dispatch handler. It stops when events are suppressed, when the event has already
		/// fired, or when the context site has not been inspected by the triggering faction.
		/// </summary>
		private void OnGeoscapeEvent(BaseEventData eventData, BaseEventContext context)
		{
			if (this.SuppressEvents)
			{
				return;
			}
			GeoscapeEventData geoscapeEventData = (GeoscapeEventData)eventData;
			if (this.IsEventTriggered(geoscapeEventData.EventID))
			{
				return;
			}
			GeoscapeEventContext geoscapeEventContext = (GeoscapeEventContext)context;
			if (geoscapeEventContext.Site != null && !geoscapeEventContext.Site.GetInspected(geoscapeEventContext.TriggeringFaction))
			{
				return;
			}
			if (geoscapeEventData.IsMatchingConditions(geoscapeEventContext))
			{
				this.OnEventTriggered(geoscapeEventData, geoscapeEventContext);
			}
			// This report runs whether or not the conditions matched. It happens only when the
			// client instance is enabled and the triggering faction is the viewer's faction.
			AmplitudeWebClient instance = AmplitudeWebClient.Instance;
			if (instance.Enabled && geoscapeEventContext.TriggeringFaction == this._level.ViewerFaction)
			{
				instance.OnEncounterTriggered(geoscapeEventData.EventID, "Unknown");
			}
		}
		/// <summary>
		/// The event is put on the fired list before listeners run, so if a listener raises the
		/// same event again, OnGeoscapeEvent sees it as already fired.
		/// </summary>
		protected void OnEventTriggered(GeoscapeEventData @event, GeoscapeEventContext context)
		{
			Debug.Log("Geoscape Event '" + @event.EventID + "' triggered!");
			this.DisableGeoscapeEvent(@event.EventID);
			GeoscapeEvent geoscapeEvent = new GeoscapeEvent(@event, context);
			if (this.GeoscapeEventRaised != null)
			{
				this.GeoscapeEventRaised(geoscapeEvent);
			}
		}
		private void SetEventMission(GeoscapeEventData @event, GeoscapeEventContext context)
		{
			if (context.Site == null)
			{
				return;
			}
			IEnumerable<OutcomeStartMission> missionOutcomes = from m in from s in @event.Choices
			select s.Outcome.StartMission
			where m.MissionTypeDef != null
			select m;
			if (missionOutcomes.Count<OutcomeStartMission>() > 1)
			{
				return;
			}
			OutcomeStartMission outcomeStartMission = missionOutcomes.FirstOrDefault<OutcomeStartMission>();
			if (outcomeStartMission == null || outcomeStartMission.MissionTypeDef == null)
			{
				return;
			}
			context.Site.CreateCustomMission(outcomeStartMission.MissionTypeDef);
			GeoCustomMission geoCustomMission = (GeoCustomMission)context.Site.ActiveMission;
			geoCustomMission.WinTriggerEventID = outcomeStartMission.WonEventID;
			geoCustomMission.LoseTriggerEventID = outcomeStartMission.LostEventID;
		}
		/// <summary>
		/// Snapshots the variables, the fired list and the suppression flag into new lists. It must
		/// be called before saving for the current state to be kept.
		/// </summary>
		public void RecordInstanceData()
		{
			this.InstanceData = new GeoscapeEventSystem.EventSystemInstanceData
			{
				CustomVariables = this._customVariables.ToList<KeyValuePair<string, int>>(),
				TriggeredEncounters = this._triggeredEvents.ToList<string>(),
				SupressEvents = this.SuppressEvents
			};
		}
		/// <summary>
		/// Sets SuppressEvents, which makes OnGeoscapeEvent ignore every dispatched event. Direct
		/// calls to OnEventTriggered are not affected.
		/// </summary>
		[ConsoleCommand(Command = "geo_event_suppress", Description = "Supress any encounters from triggering")]
		public static void SetSiteEvent(IConsole console, bool set)
		{
			GeoLevelController._ConsoleGetLevelController().EventSystem.SuppressEvents = set;
		}
		[ConsoleCommand(Command = "geo_event_set", Description = "Set an event for given site")]
		public static void SetSiteEvent(IConsole console, string eventID)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			GeoSite geoSite = GeoSite.SelectSiteUnderCursor();
			if (geoLevelController.EventSystem.GetEventByID(eventID, false) == null)
			{
				console.WriteLine("EventID not found: " + eventID, new object[0]);
				return;
			}
			geoLevelController.EventSystem.SetEventForSite(geoSite, eventID);
		}
		[ConsoleCommand(Command = "geo_event_enable", Description = "Enable event for triggering")]
		public static void EnableEvent(IConsole console, string eventID)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			if (geoLevelController.EventSystem.GetEventByID(eventID, false) == null)
			{
				console.WriteLine("EventID not found: " + eventID, new object[0]);
				return;
			}
			geoLevelController.EventSystem.EnableGeoscapeEvent(eventID);
		}
		/// <summary>
		/// Fires an event by hand and skips suppression, the inspection check and the conditions by
		/// calling OnEventTriggered directly. It builds a context for each of the event's types;
		/// when several types succeed, the last one's context is used.
		/// </summary>
		[ConsoleCommand(Command = "geo_event_trigger", Description = "Triggers an event by id")]
		public static void TriggerEvent(IConsole console, string eventID)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			GeoscapeEventSystem eventSystem = geoLevelController.EventSystem;
			GeoscapeEventDef eventByID = eventSystem.GetEventByID(eventID, false);
			eventSystem.EnableGeoscapeEvent(eventID);
			GeoscapeEventContext geoscapeEventContext = null;
			List<GeoscapeEventType> eventTypes = eventByID.EventTypes.ToList<GeoscapeEventType>();
			// An event with no types is treated as Undefined, which falls into the site-based path
			// below.
			if (eventTypes.Count == 0)
			{
				eventTypes.Add(GeoscapeEventType.Undefined);
			}
			foreach (GeoscapeEventType e in eventTypes)
			{
				switch (e)
				{
				case GeoscapeEventType.Undefined:
				case GeoscapeEventType.SiteVisited:
				{
					// Requires the selected actor to be a vehicle. A null or non-vehicle selection
					// fails on the cast or when its current site is read.
					GeoVehicle vehicle = (GeoVehicle)geoLevelController.View.SelectedActor;
					List<GeoSite> candidateSites = new List<GeoSite>();
					// When the event has filters, the vehicle's current site is used if any site
					// filter accepts it. Otherwise the first site from GetValidSitesForEvent is
					// used.
					if (eventByID.Filters.Length != 0)
					{
						if (eventByID.SiteFilters.Any((GeoSiteEventFilterDef s) => s.IsValidEventForSite(vehicle.CurrentSite)))
						{
							candidateSites.Add(vehicle.CurrentSite);
						}
						else
						{
							candidateSites.AddRange(eventSystem.GetValidSitesForEvent(eventID));
						}
					}
					else
					{
						candidateSites.Add(vehicle.CurrentSite);
					}
					GeoSite geoSite = candidateSites.FirstOrDefault<GeoSite>();
					if (geoSite == null)
					{
						throw new ConsoleCommandException("No site found to trigger event '" + eventID + "' manually from!");
					}
					// A site other than the current one gets the vehicle teleported to it and
					// marked inspected for the vehicle's owner, so the visit looks real.
					if (geoSite != vehicle.CurrentSite)
					{
						vehicle.TeleportToSite(geoSite);
						geoSite.SetInspected(vehicle.Owner, true);
					}
					geoscapeEventContext = new GeoscapeEventContext(geoSite, geoLevelController.ViewerFaction, vehicle);
					console.WriteLine("Manual trigger of event '" + eventID + "' from site '" + geoSite.LocalizedSiteName + "'", new object[0]);
					break;
				}
				case GeoscapeEventType.ResearchCompleted:
					// Uses the first research filter whose research appears in the faction's list.
					// A filter with no ResearchedBy uses the viewer faction. The break leaves only
					// this filter loop.
					foreach (GeoResearchEventFilterDef researchFilter in eventByID.ResearchFilters)
					{
						GeoFaction geoFaction = (researchFilter.ResearchedBy == null) ? geoLevelController.ViewerFaction : geoLevelController.GetFaction(researchFilter.ResearchedBy);
						ResearchElement researchElement = geoFaction.Research.FactionResearches.FirstOrDefault((ResearchElement f) => f.ResearchDef.Id == researchFilter.ResearchID);
						if (researchElement != null)
						{
							geoscapeEventContext = new GeoscapeEventContext(geoFaction, researchElement);
							console.WriteLine(string.Format("Manual trigger of event '{0}' from faction '{1}'", eventID, geoFaction), new object[0]);
							break;
						}
					}
					break;
				case GeoscapeEventType.HavenZoneCompleted:
					foreach (GeoHavenZoneEventFilterDef filter in eventByID.HavenZoneFilters)
					{
						// Finds the first haven of the constructing faction, or of the viewer
						// faction when none is set, that has a zone with the filter's ZoneDef.
						GeoHaven geoHaven = (filter.ConstructedBy == null ? geoLevelController.ViewerFaction : geoLevelController.GetFaction(filter.ConstructedBy)).Havens.FirstOrDefault((GeoHaven f) => f.Zones.Any((GeoHavenZone z) => z.Def == filter.ZoneDef));
						if (geoHaven != null)
						{
							GeoHavenZone geoHavenZone = geoHaven.Zones.First((GeoHavenZone z) => z.Def == filter.ZoneDef);
							geoscapeEventContext = new GeoscapeEventContext(geoHaven, geoHavenZone);
							console.WriteLine("Manual trigger of event '" + eventID + "' from site '" + geoHaven.Site.LocalizedSiteName + "'", new object[0]);
							break;
						}
					}
					break;
				case GeoscapeEventType.DiplomacyChanged:
				{
					// Only the first diplomacy filter is used; First throws when the event has
					// none.
					GeoFaction fromFaction = geoLevelController.GetFaction(eventByID.DiplomacyFilters.First<GeoDiplomacyEventFilterDef>().FromFaction);
					GeoFaction toFaction = geoLevelController.GetFaction(eventByID.DiplomacyFilters.First<GeoDiplomacyEventFilterDef>().ToFaction);
					geoscapeEventContext = new GeoscapeEventContext(fromFaction, toFaction);
					console.WriteLine("Manual trigger of event '" + eventID + "'", new object[0]);
					break;
				}
				case GeoscapeEventType.VariableChanged:
					geoscapeEventContext = new GeoscapeEventContext(eventByID.VariableFilters.First<GeoVariableChangedEventFilterDef>().VariableName);
					console.WriteLine("Manual trigger of event '" + eventID + "'", new object[0]);
					break;
				case GeoscapeEventType.SDIChanged:
					geoscapeEventContext = new GeoscapeEventContext(geoLevelController.AlienFaction, geoLevelController.ViewerFaction);
					console.WriteLine("Manual trigger of event '" + eventID + "'", new object[0]);
					break;
				}
			}
			// A null context means no type could build one, for example a research filter whose
			// research is missing from the faction's list.
			if (geoscapeEventContext != null)
			{
				eventSystem.OnEventTriggered(eventByID.GeoscapeEventData, geoscapeEventContext);
				return;
			}
			throw new ConsoleCommandException("Event '" + eventID + "' did not pass any triggers!");
		}
		[ConsoleCommand(Command = "geo_event_variable_get", Description = "Get value of custom event variable")]
		public static void GetVariable(IConsole console, string variable)
		{
			int variableValue = GeoLevelController._ConsoleGetLevelController().EventSystem.GetVariable(variable);
			console.WriteLine(string.Format("{0} = {1}", variable, variableValue), new object[0]);
		}
		[ConsoleCommand(Command = "geo_event_variable_set", Description = "Set value of custom event variable")]
		public static void SetVariable(IConsole console, string variable, int value)
		{
			GeoLevelController._ConsoleGetLevelController().EventSystem.SetVariable(variable, value);
		}
		[ConsoleCommand(Command = "geo_event_status", Description = "Get info if event was triggered")]
		public static void EventStatus(IConsole console, string eventId)
		{
			GeoscapeEventSystem eventSystem = GeoLevelController._ConsoleGetLevelController().EventSystem;
			bool isTriggered = eventSystem.IsEventTriggered(eventId);
			// The location is searched only among active sites.
			GeoSite geoSite = eventSystem.FindEventLocation(eventId);
			console.WriteLine(string.Format("Event '{0}' triggered: {1}, located at {2}", eventId, isTriggered, (geoSite == null) ? "nowhere" : geoSite.name), new object[0]);
		}
		[ConsoleCommand(Command = "geo_event_find", Description = "Find location of an event, if it's assigned somewhere")]
		public static void FindEvent(IConsole console, string eventId)
		{
			GeoLevelController geoLevelController = GeoLevelController._ConsoleGetLevelController();
			GeoSite geoSite = geoLevelController.EventSystem.FindEventLocation(eventId);
			if (geoSite != null)
			{
				console.WriteLine("Event '" + eventId + "' found at: " + geoSite.name, new object[0]);
				geoLevelController.View.ChaseTarget(geoSite, false);
				return;
			}
			console.WriteLine("Event '" + eventId + "' is not placed at any site!", new object[0]);
		}
		[ConsoleCommand(Command = "geo_event_list", Description = "List all triggered events")]
		public static void ListTriggeredEvents(IConsole console, string eventId)
		{
			GeoscapeEventSystem eventSystem = GeoLevelController._ConsoleGetLevelController().EventSystem;
			console.WriteLine("Triggered Events: " + string.Join(", ", eventSystem._triggeredEvents), new object[0]);
		}

		/// <summary>
		/// Percent chance of an encounter on a first visit to a non-exploration site, compared
		/// against a 0 to 99 roll.
		/// </summary>
		[global::UnityEngine.Range(0f, 100f)]
		public int SiteEncounterChance = 35;

		/// <summary>
		/// Percent chance of an encounter on a first visit to an exploration site with no tags.
		/// </summary>
		[global::UnityEngine.Range(0f, 100f)]
		public int ExplorationSiteEncounterChance = 35;

		/// <summary>
		/// Percent chance that an exploration site left empty gets an alien ambush instead of a
		/// filler event.
		/// </summary>
		[global::UnityEngine.Range(0f, 100f)]
		public int ExplorationAmbushChance = 35;

		public int DiplomacyObjectiveSitePickupRangeScale = 100;

		/// <summary>
		/// Filler events for exploration sites left with no encounter and no ambush; one is picked
		/// at random.
		/// </summary>
		public List<string> EmptyExplorationEventIds = new List<string>();

		/// <summary>
		/// Custom event variables; a missing key reads as 0.
		/// </summary>
		private Dictionary<string, int> _customVariables = new Dictionary<string, int>();

		/// <summary>
		/// IDs of events that have already fired and are blocked until enabled again. The list
		/// holds no duplicates through DisableGeoscapeEvent.
		/// </summary>
		private List<string> _triggeredEvents = new List<string>();

		private List<GeoscapeEventDef> _scratchEventsList = new List<GeoscapeEventDef>();

		/// <summary>
		/// Priority definitions not yet placed on any site. The list is rebuilt in OnLevelStart and
		/// shrinks as events are assigned.
		/// </summary>
		private List<GeoscapeEventDef> _remainingPriorityEvents = new List<GeoscapeEventDef>();

		private EventusManager _eventus;

		/// <summary>
		/// All definitions with a non-empty EventID, loaded in OnLevelStart; it is the only source
		/// for lookups by ID.
		/// </summary>
		private List<GeoscapeEventDef> _events;

		private GeoLevelController _level;

		/// <summary>
		/// Their order sets precedence when several pending priority events accept the same site.
		/// </summary>
		public string[] PrioritySiteEvents;

		/// <summary>
		/// The saved state is applied in OnLevelStart. When it is null, the in-memory state is left
		/// as it is.
		/// </summary>
		public GeoscapeEventSystem.EventSystemInstanceData InstanceData;

		/// <summary>
		/// Raised once for each event that passes its checks, after the event is marked as fired.
		/// </summary>
		public event Action<GeoscapeEvent> GeoscapeEventRaised;

		public event Action<string, int> VariableSet;

		public bool SuppressEvents { get; set; }

		/// <summary>
		/// Saved state that RecordInstanceData writes and OnLevelStart reads back.
		/// </summary>
		[SerializeType]
		public class EventSystemInstanceData
		{

			[SerializeMember]
			public List<KeyValuePair<string, int>> CustomVariables;

			[SerializeMember]
			public List<string> TriggeredEncounters;

			[SerializeMember]
			public bool SupressEvents;
		}
	}
}
