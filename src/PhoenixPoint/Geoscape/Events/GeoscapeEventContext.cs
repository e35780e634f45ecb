/*
 * Holds what triggered a geoscape event: a site visit, a research element, a haven zone, a pair of
 * factions, or a changed variable. Each constructor fills only the properties for its own trigger
 * and leaves the rest null. Each constructor also calls Init to capture the current level
 * controller. ReplaceEventTokens fills bracketed placeholders in event text from this context
 * through a shared static table of resolvers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Events
{
	public class GeoscapeEventContext : Base.Eventus.BaseEventContext
	{
		public GeoscapeEventContext(GeoSite site, GeoFaction triggeringFaction, GeoVehicle visitedBy)
		{
			TriggeringFaction = triggeringFaction;
			Site = site;
			// For site visits the Sender is the visiting vehicle. The research and faction
			// constructors use the triggering faction, and the haven constructor uses the site.
			Sender = Vehicle = visitedBy;

			Init();
		}

		public GeoscapeEventContext(GeoFaction triggeringFaction, ResearchElement research)
		{
			Research = research;
			Sender = TriggeringFaction = triggeringFaction;

			Init();
		}

		public GeoscapeEventContext(GeoHaven haven, GeoHavenZone zone)
		{
			HavenZone = zone;
			Sender = Site = haven.Site;
			// The triggering faction is the owner of the haven's site, not a visiting faction.
			TriggeringFaction = haven.Site.Owner;

			Init();
		}

		public GeoscapeEventContext(GeoFaction triggeringFaction, GeoFaction secondaryFaction)
		{
			Sender = TriggeringFaction = triggeringFaction;
			SecondaryFaction = secondaryFaction;

			Init();
		}

		public GeoscapeEventContext(string variable)
		{
			// Only VariableChanged is set here. Site, Vehicle and the factions stay null.
			VariableChanged = variable;

			Init();
		}

		public override object Sender { get; }
		public GeoSite Site { get; }
		public GeoVehicle Vehicle { get; }
		public GeoFaction TriggeringFaction { get; }
		public GeoFaction SecondaryFaction { get; }
		public ResearchElement Research { get; }
		public GeoHavenZone HavenZone { get; }
		public string VariableChanged { get; }
		public GeoLevelController Level { get; private set; }

		/// <summary>
		/// Each key in the table is looked up in the text, and its resolver runs only when the key
		/// is present. A resolver result that is null or empty leaves the token unchanged in the
		/// text.
		/// </summary>
		public string ReplaceEventTokens(string originalText)
		{
			string result = originalText;
			foreach (var replacer in _tokenReplacers)
				if (result.Contains(replacer.Key))
				{
					// Resolvers read Site or Vehicle directly, so a token for data missing from
					// this context, such as [AircraftName] with no vehicle, fails inside the
					// resolver.
					string value = replacer.Value(this);
					if (!String.IsNullOrEmpty(value))
						result = result.Replace(replacer.Key, value);
				}

			return result;
		}

		private void Init()
		{
			// Captured once at construction from whatever level is current then.
			Level = Base.Core.GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
		}

		private delegate string TokenReplacer(GeoscapeEventContext context);

		/// <summary>
		/// Shared by all contexts. Forename and Surname split LeaderName on spaces, so a two-word
		/// name gives its first word and its last word, and a one-word name gives that word for
		/// both.
		/// </summary>
		private static Dictionary<string, TokenReplacer> _tokenReplacers = new Dictionary<string, TokenReplacer>()
		{
			{"[HavenName]", context => context.Site.SiteName.Localize()},
			{"[HavenLeader]", context => context.Site.GetComponent<GeoHaven>().LeaderName},
			{"[AircraftName]", context => context.Vehicle.Name},
			{
				"[HavenLeaderForename]",
				context => context.Site.GetComponent<GeoHaven>().LeaderName.Split(' ').FirstOrDefault()
			},
			{
				"[HavenLeaderSurname]",
				context => context.Site.GetComponent<GeoHaven>().LeaderName.Split(' ').LastOrDefault()
			}
		};
	}
}
