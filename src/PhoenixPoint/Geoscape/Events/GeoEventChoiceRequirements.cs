/*
 * Checks whether a faction meets the conditions attached to an event choice: enough resources in
 * its wallet, diplomacy thresholds with the visited site's leader or owner, and a research ID.
 * PassRequirements runs the three checks in turn and fails on the first one that is not met.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Events
{
	[Serializable]
	public class GeoEventChoiceRequirements
	{
		/// <summary>
		/// Starts as an empty pack rather than null, so the wallet check in PassRequirements runs
		/// by default.
		/// </summary>
		public ResourcePack Resources = new ResourcePack();
		public List<GeoEventChoiceDiplomacy> Diplomacy = new List<GeoEventChoiceDiplomacy>();
		public string CompletedResearchID;
		
		/// <summary>
		/// Short-circuits in the order resources, diplomacy, research. A null Diplomacy list or an
		/// empty research ID skips that check.
		/// </summary>
		public bool PassRequirements(GeoFaction faction, GeoscapeEventContext context)
		{
			if(Resources!=null && !faction.Wallet.HasResources(Resources)) return false;
			if(Diplomacy!=null && !PassDiplomacy(faction, context)) return false;
			if(!String.IsNullOrEmpty(CompletedResearchID) && !PassResearch(faction)) return false;

			return true;
		}

		private bool PassResearch(GeoFaction faction)
		{
			if (faction.Research == null)
				return false;
			
			// Passes when any entry in FactionResearches has a ResearchDef Id equal to
			// CompletedResearchID.
			return faction.Research.FactionResearches.Any(r => r.ResearchDef.Id == CompletedResearchID);
		}
		private bool PassDiplomacy(GeoFaction faction, GeoscapeEventContext context)
		{
			foreach (var diplomacy in Diplomacy)
			{
				// Needs a context with a Site. The owner is read again on each pass through the
				// loop.
				GeoFaction siteFaction = context.Site.Owner;
				switch (diplomacy.Target)
				{
					case GeoEventChoiceDiplomacy.DiplomacyTarget.SiteLeader:
						GeoHaven haven = context.Site.GetComponent<GeoHaven>();
						switch (diplomacy.Operator)
						{
							case GeoEventChoiceDiplomacy.DiplomacyOperator.Greater:
								// Greater acts as "at least". With Value 50, a diplomacy of
								// exactly 50 passes and 49 fails. Less is the mirror check, so
								// equality also passes there.
								if (haven.Leader.Diplomacy.GetDiplomacy(faction) < diplomacy.Value) return false;
								break;
							case GeoEventChoiceDiplomacy.DiplomacyOperator.Less:
								if (haven.Leader.Diplomacy.GetDiplomacy(faction) > diplomacy.Value) return false;
								break;
						}
						break;
					// Entries with any other target or operator are skipped and do not block the
					// choice.
					case GeoEventChoiceDiplomacy.DiplomacyTarget.SiteFaction:
						switch (diplomacy.Operator)
						{
							case GeoEventChoiceDiplomacy.DiplomacyOperator.Greater:
								if (siteFaction.Diplomacy.GetDiplomacy(faction) < diplomacy.Value) return false;
								break;
							case GeoEventChoiceDiplomacy.DiplomacyOperator.Less:
								if (siteFaction.Diplomacy.GetDiplomacy(faction) > diplomacy.Value) return false;
								break;
						}
						break;
				}
			}
			return true;
		}
	}
}
