/*
 * One faction's card on the diplomacy screen is filled here. The card stays hidden until the
 * viewer has discovered the faction, unless everything is unlocked. Once shown, it displays leader
 * art, the number of functioning sites, total haven population and the current diplomacy mission
 * state, plus a relation bar for each other discovered faction. The mission area shows one of
 * three states: a point of interest to locate, an aggression mission to accept, or a prompt to
 * raise diplomacy. A faction with no functioning sites gets a death message instead. The locate
 * and accept buttons raise events carrying the site and faction cached by the last Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using static PhoenixPoint.Common.Core.PartyDiplomacy;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleDiplomacySection : MonoBehaviour
	{
		public void Awake()
		{
			// The handlers are wired once in Awake, and the events carry whatever site and faction
			// the latest Init stored.
			this.LocateButton.PointerClicked += new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.OnLocateButton);
			this.AcceptMissionButton.PointerClicked += new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.OnAcceptMission);
		}

		public void Init(GeoscapeViewContext context)
		{
			// The faction is cached before the visibility check, so the accept event can still
			// refer to it.
			this._faction = context.Level.GetFaction(this.SectionFaction);
			bool discovered = (context.ViewerFaction as GeoPhoenixFaction).IsFactionDiscovered(this.SectionFaction);
			// GameUtl.AllUnlocked bypasses the discovery check.
			if (!GameUtl.AllUnlocked && !discovered)
			{
				base.gameObject.SetActive(false);
				return;
			}
			base.gameObject.SetActive(true);
			this.ResearchedObject.SetActive(true);
			this.FactionName.SetTerm(this.SectionFaction.Name.LocalizationKey);
			// Only Functioning sites count toward the site total, the population and whether a
			// mission can be shown.
			List<GeoSite> liveSites = this._faction.Sites.Where((GeoSite s) => s.State == GeoSiteState.Functioning).ToList<GeoSite>();
			this.LeaderName.SetTerm(this.SectionFaction.Name.LocalizationKey);
			this.FactionLeader.sprite = this._faction.Def.GeoFactionViewDef.LeaderArtIcon;
			if (!liveSites.Any<GeoSite>())
			{
				this.UnavailableMissionText.SetTerm("KEY_DIPLOMACY_DEATH");
				this.LocateButton.gameObject.SetActive(false);
				this.AvailableMissionParentObj.SetActive(false);
				this.AcceptMissionButton.gameObject.SetActive(false);
			}
			else
			{
				this._diplomacyState = this._faction.Diplomacy.GetFactionDiplomacyState(context.ViewerFaction);
				// A point of interest takes priority over an aggression mission.
				if (this._diplomacyState?.PointOfInterest != null)
				{
					this.LocateButton.gameObject.SetActive(true);
					this.AvailableMissionParentObj.SetActive(true);
					this.AcceptMissionButton.gameObject.SetActive(false);
					this.MissionDescription.text = this._diplomacyState.Description.Localize();
					// This is the only branch that sets _missionSite, and it is also the only one
					// that shows the locate button.
					this._missionSite = this._diplomacyState.PointOfInterest;
				}
				else if (this._diplomacyState?.AggresionMission != null)
				{
					this.AvailableMissionParentObj.SetActive(true);
					this.MissionDescription.text = this._diplomacyState.AggresionMission.GetDescription();
					this.LocateButton.gameObject.SetActive(false);
					this.UnavailableMissionText.SetTerm("KEY_OBJECTIVE_ACCEPTED_MISSION");
					// The accept button stays visible only until the aggression mission is
					// accepted.
					this.AcceptMissionButton.gameObject.SetActive(!this._diplomacyState.AggresionMission.Accepted);
				}
				else
				{
					this.LocateButton.gameObject.SetActive(false);
					this.AvailableMissionParentObj.SetActive(false);
					this.AcceptMissionButton.gameObject.SetActive(false);
					this.UnavailableMissionText.gameObject.SetActive(true);
					this.UnavailableMissionText.SetTerm("KEY_DIPLOMACY_INCREASE");
				}
			}
			int totalPopulation = 0;
			foreach (GeoSite site in liveSites)
			{
				GeoHaven haven = site.GetComponent<GeoHaven>();
				// Sites without a GeoHaven component add nothing to the population.
				if (!(haven == null))
				{
					totalPopulation += haven.Population;
				}
			}
			this.FactionValue.text = liveSites.Count<GeoSite>().ToString();
			// The format groups thousands using the current culture, so 12345 appears as "12,345"
			// in English.
			this.Population.text = string.Format("{0:#,0}", totalPopulation);
			this.LeaderName.Term = this._faction.Def.GeoFactionViewDef.LeaderName.LocalizationKey;
			foreach (UIModuleDiplomacySlider slider in this.Sliders)
			{
				this.InitRelationSlider(slider, context);
			}
		}

		private void SetupNotResearchedFaction()
		{
			// This hides the researched content and every slider, and shows the research prompt
			// instead.
			this.ResearchedObject.SetActive(false);
			this.AvailableMissionParentObj.SetActive(false);
			this.UnavailableMissionText.SetTerm("KEY_DIPLOMACY_RESEARCH");
			foreach (UIModuleDiplomacySlider slider in this.Sliders)
			{
				slider.gameObject.SetActive(false);
			}
		}

		private void InitRelationSlider(UIModuleDiplomacySlider slider, GeoscapeViewContext context)
		{
			// This slider check has no AllUnlocked bypass, so a slider for an undiscovered faction
			// is always hidden.
			if (!(context.ViewerFaction as GeoPhoenixFaction).IsFactionDiscovered(slider.ViewedFaction))
			{
				slider.gameObject.SetActive(false);
				return;
			}
			slider.gameObject.SetActive(true);
			GeoFaction faction = context.Level.GetFaction(slider.ViewedFaction);
			slider.FactionIcon.gameObject.SetActive(true);
			slider.FactionIcon.sprite = faction.Def.GeoFactionViewDef.FactionIcon;
			string tooltipText = this.RelationText.Localize();
			tooltipText = tooltipText.Replace("{0}", slider.ViewedFaction.Name.Localize());
			slider.RelationsTooltip.TipText = tooltipText;
			GeoFaction sectionFaction = context.Level.GetFaction(this.SectionFaction);
			Relation relation = sectionFaction.Diplomacy.GetRelation(faction);
			if (relation == null)
			{
				// With no relation, the bar is scaled to zero width, and the text and colours keep
				// their old values.
				slider.ModifiedObject.localScale = new Vector3(0f, 1f, 1f);
				return;
			}
			UIColorController barColor = slider.ModifiedObject.GetComponent<UIColorController>();
			// Colour state is reset before it is chosen, because the same slider objects are
			// reused across Init calls.
			barColor.SetWarningActive(false, false);
			barColor.UseSecondaryColor = false;
			PartyDiplomacyStateEntry diplomacyStateEntry = sectionFaction.Diplomacy.GetDiplomacyStateEntry(faction);
			string stateText = LocalizationManager.GetTranslation(diplomacyStateEntry.StateText.LocalizationKey, true, 0, true, false, null, null);
			string percentageText = LocalizationManager.GetTranslation("KEY_PERCENTAGE_VALUE", true, 0, true, false, null, null);
			// The raw Diplomacy value fills the percentage text's {0}.
			percentageText = percentageText.Replace("{0}", relation.Diplomacy.ToString());
			slider.RelationsText.text = stateText + " " + percentageText;
			UIColorController textColor = slider.RelationsText.GetComponent<UIColorController>();
			textColor.SetWarningActive(false, false);
			textColor.UseSecondaryColor = false;
			// Conflict, Hostile and Unfriendly use the warning colour, and Friendly, Pact and
			// Allied use the secondary colour. Neutral and any other state keep the primary
			// colour.
			switch (diplomacyStateEntry.State)
			{
			case PartyDiplomacyState.Conflict:
			case PartyDiplomacyState.Hostile:
			case PartyDiplomacyState.Unfriendly:
				textColor.SetWarningActive(true, false);
				barColor.SetWarningActive(true, false);
				break;
			case PartyDiplomacyState.Neutral:
				break;
			default:
				switch (diplomacyStateEntry.State)
				{
				case PartyDiplomacyState.Friendly:
				case PartyDiplomacyState.Pact:
				case PartyDiplomacyState.Allied:
					textColor.UseSecondaryColor = true;
					barColor.UseSecondaryColor = true;
					break;
				}
				break;
			}
			textColor.UpdateColor();
			barColor.UpdateColor();
			// For example, a Diplomacy of 40 with a MaxDiplomacy of 100 scales the bar to 0.4 of
			// its width.
			float relationFraction = (float)relation.Diplomacy / (float)sectionFaction.Diplomacy.MaxDiplomacy;
			slider.ModifiedObject.localScale = new Vector3(relationFraction, 1f, 1f);
		}

		private void OnLocateButton()
		{
			this.OnMissionClicked(this._missionSite);
		}

		private void OnAcceptMission()
		{
			// The event carries this section's faction rather than the mission.
			this.OnAcceptMissionClicked(this._faction);
		}

		public GeoFactionDef SectionFaction;

		public event Action<GeoSite> OnMissionClicked;

		public event Action<GeoFaction> OnAcceptMissionClicked;

		private GeoSite _missionSite;

		private FactionDiplomacyState _diplomacyState;

		private GeoFaction _faction;

		[Header("Faction linked objects")]
		public Localize FactionName;

		public GameObject ResearchedObject;

		public Localize LeaderName;

		public Image FactionLeader;

		public Text Population;

		public Text FactionValue;

		[Header("Faction mission linked objects")]
		public Localize UnavailableMissionText;

		public PhoenixGeneralButton LocateButton;

		public GameObject AvailableMissionParentObj;

		public Text MissionDescription;

		public Localize MissionReward;

		public PhoenixGeneralButton AcceptMissionButton;

		[Header("Faction relation objects")]
		public List<UIModuleDiplomacySlider> Sliders;

		[Header("Localization")]
		public LocalizedTextBind RelationText;
	}
}
