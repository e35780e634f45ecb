/*
 * Holds a geoscape event's data and its definition. GeoscapeEventData carries the text, the
 * choices and the variation conditions, and checks all conditions against either an event context
 * or a site with its visiting faction. GeoscapeEventDef wraps one such data object and exposes its
 * filters by type. It stores its event types as a comma-separated list of names in the def's Name,
 * which is parsed on first use and cached. CanBeAssignedToSite combines the site filters with the
 * site conditions to decide whether the event may be attached to a site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Eventus;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Events.Conditions;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
namespace PhoenixPoint.Geoscape.Events.Eventus
{
	[Serializable]
	public class GeoscapeEventData : BaseEventData
	{
		public string EventID;
		public string Flavour;
		public string Leader;
		public LocalizedTextBind Title;
		public LocalizedTextBind Summary;
		[Header("Conditions")]
		public List<GeoEventVariationConditionDef> Conditions = new List<GeoEventVariationConditionDef>();
		[Header("Description")]
		public List<EventTextVariation> Description = new List<EventTextVariation>();
		[Header("Choices")]
		public List<GeoEventChoice> Choices = new List<GeoEventChoice>();
		/// <summary>
		/// Stops at the first failing condition; an empty Conditions list always matches.
		/// </summary>
		public bool IsMatchingConditions(GeoscapeEventContext context)
		{
			foreach (GeoEventVariationConditionDef condition in Conditions)
			{
				if (!condition.IsTrue(context))
				{
					return false;
				}
			}
			return true;
		}
		public bool IsValidForSite(GeoSite site, GeoFaction visitingFaction)
		{
			return Conditions.All((GeoEventVariationConditionDef s) => s.IsTrueForSite(site, visitingFaction));
		}
	}
	[CreateAssetMenu(fileName = "GeoscapeEventDef", menuName = "Defs/Events/Geoscape Event")]
	[DontCreateDefaultDefInstance]
	public class GeoscapeEventDef : BaseEventDef
	{
		/// <summary>
		/// Maps the names stored in Name to event types; GetEventName searches this table in
		/// reverse.
		/// </summary>
		private static readonly Dictionary<string, GeoscapeEventType> _eventTypeTable = new Dictionary<string, GeoscapeEventType>
		{
			{
				"GS_SiteVisited",
				GeoscapeEventType.SiteVisited
			},
			{
				"GS_ResearchCompleted",
				GeoscapeEventType.ResearchCompleted
			},
			{
				"GS_HavenZoneCompleted",
				GeoscapeEventType.HavenZoneCompleted
			},
			{
				"GS_DiplomacyChanged",
				GeoscapeEventType.DiplomacyChanged
			},
			{
				"GS_SDIChanged",
				GeoscapeEventType.SDIChanged
			},
			{
				"GS_VariableChanged",
				GeoscapeEventType.VariableChanged
			}
		};

		private static readonly char[] _splitTokens = new char[1] { ',' };

		public GeoscapeEventData GeoscapeEventData;

		/// <summary>
		/// Built on the first read of EventDataHandlers and holds only GeoscapeEventData.
		/// </summary>
		private List<BaseEventData> _eventDataHandlersCache;

		[NonSerialized]
		private GeoscapeEventType[] _eventTypes;

		public bool CanBeAssigned = true;

		public IEnumerable<Filters.GeoSiteEventFilterDef> SiteFilters => base.Filters.OfType<Filters.GeoSiteEventFilterDef>();

		public IEnumerable<Filters.GeoResearchEventFilterDef> ResearchFilters => base.Filters.OfType<Filters.GeoResearchEventFilterDef>();

		public IEnumerable<Filters.GeoHavenZoneEventFilterDef> HavenZoneFilters => base.Filters.OfType<Filters.GeoHavenZoneEventFilterDef>();

		public IEnumerable<Filters.GeoDiplomacyEventFilterDef> DiplomacyFilters => base.Filters.OfType<Filters.GeoDiplomacyEventFilterDef>();

		public IEnumerable<Filters.GeoVariableChangedEventFilterDef> VariableFilters => base.Filters.OfType<Filters.GeoVariableChangedEventFilterDef>();

		public string EventID => GeoscapeEventData.EventID;

		public override List<BaseEventData> EventDataHandlers
		{
			get
			{
				if (_eventDataHandlersCache == null)
				{
					_eventDataHandlersCache = new List<BaseEventData>(1) { GeoscapeEventData };
				}
				return _eventDataHandlersCache;
			}
		}

		public static string GetEventName(GeoscapeEventType type)
		{
			// Returns null for a type that has no entry, because FirstOrDefault yields a default
			// pair.
			return _eventTypeTable.FirstOrDefault((KeyValuePair<string, GeoscapeEventType> s) => s.Value == type).Key;
		}

		public GeoscapeEventType[] EventTypes
		{
			get
			{
				return _eventTypes ?? (_eventTypes = ParseEventTypes());
			}
			set
			{
				// Writes names into Name, so SiteVisited and SDIChanged become
				// "GS_SiteVisited,GS_SDIChanged". It also clears the cache so the next read parses
				// Name again.
				base.Name = string.Join(",", value.Select((GeoscapeEventType type) => GetEventName(type)));
				_eventTypes = null;
			}
		}

		private GeoscapeEventType[] ParseEventTypes()
		{
			string[] typeNames = base.Name.Split(_splitTokens, StringSplitOptions.RemoveEmptyEntries);
			GeoscapeEventType[] eventTypes = new GeoscapeEventType[typeNames.Length];
			for (int i = 0; i < typeNames.Length; i++)
			{
				string key = typeNames[i].Trim();
				// A name that is not in the table throws KeyNotFoundException; the split has
				// already dropped empty entries, and spaces are trimmed.
				eventTypes[i] = _eventTypeTable[key];
			}
			return eventTypes;
		}

		public bool CanBeAssignedToSite(GeoSite site, GeoFaction visitingFaction)
		{
			// Sites with a diplomatic objective are excluded. At least one site filter must accept
			// the site and all conditions must hold. A tagged site also needs some
			// SiteConditionDef among the conditions.
			if (!site.HasDiplomaticObjective && SiteFilters.Any((Filters.GeoSiteEventFilterDef f) => f.IsValidEventForSite(site)) && GeoscapeEventData.IsValidForSite(site, visitingFaction) && (site.SiteTags.Count == 0 || GeoscapeEventData.Conditions.Any((GeoEventVariationConditionDef c) => c is SiteConditionDef)))
			{
				return true;
			}
			return false;
		}
	}
}
