/*
 * Research cost paid with captured aliens of one unit class, which only the Phoenix faction holds.
 * CanAfford and CurrentValue read the faction's captured units, OnResearchStarted kills one
 * matching captive, and GetConfirmation names the class in the prompt. Any other faction can never
 * afford it and gets a value of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Cost
{
	public class LiveAlienResearchCost : ResearchCost
	{
		private LiveAlienResearchCostDef _costDef { get { return (LiveAlienResearchCostDef)ResearchCostDef; } }
		public LiveAlienResearchCost(ResearchCostDef def) : base(def) { }

		public override bool CanAfford(GeoFaction faction)
		{
			GeoPhoenixFaction geoPhoenixFaction = faction as GeoPhoenixFaction;
			if (geoPhoenixFaction == null)
			{
				return false;
			}
			LiveAlienResearchCostDef costDef = _costDef;
			// One captive of the class is enough here, whatever the def's Amount.
			return geoPhoenixFaction.CapturedUnits.Any(t => t.ClassDef == costDef.ClassDef);
		}

		public override void OnResearchStarted(ResearchElement research)
		{
			GeoPhoenixFaction geoPhoenixFaction = research.Faction as GeoPhoenixFaction;
			if (geoPhoenixFaction == null)
			{
				// Unlike CanAfford, which returns false, this throws for a non-Phoenix faction.
				throw new InvalidOperationException("Faction " + research.Faction.Name.Localize(null) + " for research " + research.ResearchDef.name + " is not a phoenix faction and has no captured units");
			}
			LiveAlienResearchCostDef costDef = _costDef;
			IEnumerable<GeoTacUnit> matchingCaptives = from t in geoPhoenixFaction.CapturedUnits
				where t.ClassDef == costDef.ClassDef
				select t;
			// Counting first lets the random pick below span all matches; one captive is killed
			// regardless of Amount.
			int captiveCount = matchingCaptives.Count<GeoTacUnit>();
			if (captiveCount == 0)
			{
				throw new InvalidOperationException("No valid captured aliens for " + research.ResearchDef.name);
			}
			// The integer Random.Range excludes its upper bound, so the index is always within 0
			// to captiveCount-1.
			int captiveIndex = UnityEngine.Random.Range(0, captiveCount);
			geoPhoenixFaction.KillCapturedUnit(matchingCaptives.ElementAt(captiveIndex));
		}

		public override int CurrentValue(GeoFaction faction)
		{
			GeoPhoenixFaction geoPhoenixFaction = faction as GeoPhoenixFaction;
			if (geoPhoenixFaction == null)
			{
				return 0;
			}
			LiveAlienResearchCostDef costDef = _costDef;
			// Not capped at Amount, unlike the item cost, so the text can show more captives than
			// are needed.
			return geoPhoenixFaction.CapturedUnits.Count((GeoTacUnit t) => t.ClassDef == costDef.ClassDef);
		}

		public override string GetConfirmation()
		{
			if (ResearchCostDef.ConfirmationText == null || string.IsNullOrEmpty(ResearchCostDef.ConfirmationText.LocalizationKey))
			{
				return string.Empty;
			}
			// Placeholder {0} gets the amount and {1} the class's first display name, translated.
			return string.Format(I2.Loc.LocalizationManager.GetTranslation(ResearchCostDef.ConfirmationText.LocalizationKey, true, 0, true, false, null, null), _costDef.Amount.ToString(), I2.Loc.LocalizationManager.GetTranslation(_costDef.ClassDef.ClassViewElementDef.DisplayName1.LocalizationKey, true, 0, true, false, null, null));
		}
	}
}
