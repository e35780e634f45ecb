/*
 * Event condition on one faction's state: its diplomacy toward another faction, whether it has
 * completed a given research, and whether it has been wiped out. Each check is skipped while its
 * field keeps its default, and with Faction null the condition always passes.
 */
using System.Linq;
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Conditions
{
	[DontCreateDefaultDefInstance]
	public class FactionConditionDef : GeoEventVariationConditionDef
	{
		public GeoFactionDef Faction;

		public GeoFactionDef WithFactionDiplomacy;

		public ComparisonOperator FactionDiplomacyCondition;

		public int DiplomacyValue;
		public string CompletedResearchID;

		public BooleanCondition IsWipedOut;

		public override bool IsTrue(GeoscapeEventContext context)
		{
			// No site is passed, so the level comes from the current level.
			return IsTrueForSite(null, context.TriggeringFaction);
		}

		public override bool IsTrueForSite(Entities.GeoSite site, GeoFaction visitingFaction)
		{
			if (Faction != null)
			{
                GeoLevelController geoLevelController = site?.GeoLevel ?? (Base.Core.GameUtl.CurrentLevel()).GetComponent<GeoLevelController>();
                GeoFaction faction = geoLevelController.GetFaction(Faction);
				if (FactionDiplomacyCondition != 0)
				{
					// Without WithFactionDiplomacy, diplomacy is measured toward the visiting
					// faction.
					GeoFaction otherFaction = ((WithFactionDiplomacy == null) ? visitingFaction : geoLevelController.GetFaction(WithFactionDiplomacy));
					if (!Compare(faction.Diplomacy.GetDiplomacy(otherFaction), DiplomacyValue, FactionDiplomacyCondition))
					{
						return false;
					}
				}
				if (!string.IsNullOrEmpty(CompletedResearchID))
				{
					if (faction.Research == null)
					{
						return false;
					}
					if (!faction.Research.Completed.Any((Entities.Research.ResearchElement r) => r.ResearchDef.Id == CompletedResearchID))
					{
						return false;
					}
				}
				// Wiped out means owning no sites: True fails while the faction still has any
				// site, and False never fails here.
				if (IsWipedOut != 0 && ConditionToBoolean(IsWipedOut) && faction.Sites.Any())
				{
					return false;
				}
			}
			return true;
		}
	}
}
