/*
 * Runs the geoscape encounter dialog for one GeoscapeEvent at a time. ShowEncounter fills in the
 * title, subtitle and art, then shows the first page. Every button press comes back through
 * OnChoiceSelected, which either moves to the next description page or applies the chosen option.
 * The fields _geoEvent, _encounterTextIndex and _pagingEvent carry this state between calls.
 * Continue and closing pages are built as throwaway GeoscapeEvent copies, each with one synthetic
 * choice, and passed to the shared choices controller. After an option is applied, a closing page
 * lists its results as coloured text lines, or the dialog ends and hands off to mission deployment
 * or launch.
 */
using AK.Wwise;
using Base;
using Base.Core;
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.UI;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewControllers.SiteEncounters;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    /// <summary>
    /// Each description page and the closing page are redrawn in place in the same panel. Reward
    /// lines are prefab instances added under SiteEncounterTextContainer beside the description
    /// text.
    /// </summary>
    public class UIModuleSiteEncounters : UIModuleBehavior
	{
        /// <summary>
        /// Rich-text format strings with a single {0} slot. They are built in Awake from
        /// RewardsColorsDef, and ShowReward wraps gains in the primary colour and losses in the
        /// secondary colour.
        /// </summary>
        public string PositiveRewardTextPattern { get; private set; }
        public string NegativeRewardTextPattern { get; private set; }

        [Header("Linkable objects")]
        [LinkableUIAsset]
        public GameObject ChoiceButtonPrefab;

        [LinkableUIAsset]
        public GameObject EncounterRewardTextPrefab;

        [LinkableUIAsset]
        public NamedListDef ResourcesList;

        [LinkableUIAsset]
        public GameObject ChoiceButtonsContainer;

        [LinkableUIAsset]
        public GameObject SiteEncounterTextContainer;

        [LinkableUIAsset]
        public SiteEncounterChoicesController ChoicesButtonController;

        [LinkableUIAsset]
        public Text EncounterDescriptionText;

        [LinkableUIAsset]
        public Text EncounterTitle;

        [LinkableUIAsset]
        public Text EncounterSubTitle;

        [LinkableUIAsset]
        public Image EncounterBackgroundImage;

        [LinkableUIAsset]
        public Image EncounterLeaderImage;

        [LinkableUIAsset]
        public GameObject EncunterLeaderGroup;

        [LinkableUIAsset]
        public GameObject EncunterLeaderInkGroup;

        [LinkableUIAsset]
        public UIColorsDef RewardsColorsDef;

        [LinkableUIAsset]
        public SiteEncountersArtCollectionDef ArtCollection;

        [LinkableUIAsset]
        public UINavigationalElementsHolder InteractableElementsHolder;

        [LinkableUIAsset]
        public NarrationSound AudioPlayer;

        [Header("Translation keys")]
        public LocalizedTextBind SiteEncounterTypeTextKey;
        public LocalizedTextBind ExplorrationSiteEncounterTextKey;
        public LocalizedTextBind EncounterLeaderDiplomacyChangedTextKey;
        public LocalizedTextBind EncounterFactionDiplomacyChangedTextKey;
        public LocalizedTextBind OKTextKey;
        public LocalizedTextBind ContinueTextKey;
        public LocalizedTextBind RecruitSingleSoldierTextKey;
        public LocalizedTextBind AircraftDamageTextKey;
        public LocalizedTextBind SoldierInjuredTextKey;
        public LocalizedTextBind SoldierTiredTextKey;
        public LocalizedTextBind AddSkillPointsTextKey;
        public LocalizedTextBind NewDiplomaticObjectiveTextKey;
        public LocalizedTextBind NewDiplomaticStateTextKey;
        public LocalizedTextBind HavenZoneDamageTextKey;
        public LocalizedTextBind HavenPopulationChangeTextKey;
        public LocalizedTextBind AllSoldierInjuredTextKey;
        public LocalizedTextBind AllSoldierTiredTextKey;
        public LocalizedTextBind MultipleHavensAttackedTextKey;
        public LocalizedTextBind SDIIncreaseTextKey;
        public LocalizedTextBind SDIDecreaseTextKey;
        public LocalizedTextBind MultipleSiteRevealedTextKey;
        public LocalizedTextBind SiteRevealedTextKey;
        public LocalizedTextBind NewPhoenixBaseTextKey;
        public LocalizedTextBind AircraftSoldiersInjuredTextKey;
        public LocalizedTextBind AircraftSoldiersTiredTextKey;

        /// <summary>
        /// Passed as the marker duration for every site revealed by a reward.
        /// </summary>
        [Tooltip("How long will POI markers stay on the geoscape. This affects revealed sites.")]
        public float POIMarkersDuration = 15f;

        /// <summary>
        /// Invoked by FinishEncounter when the dialog closes, whether through a mission start, a
        /// plain closing button or an outcome with no text and no rewards.
        /// </summary>
        public Action EncounterFinished;

        public GeoscapeViewContext Context;

        [Header("Sounds")]
        public AK.Wwise.Event OpenEncounterSoundEvent;
        public AK.Wwise.Event NewMissionSoundsEvent;
        public AK.Wwise.Event StartMissionSoundsEvent;
        public AK.Wwise.Event CancelMissionSoundsEvent;

        /// <summary>
        /// True while the current page only offers Continue. ShowEncounter recomputes it and
        /// SetEncounter clears it once real choices are on screen.
        /// </summary>
        private bool _pagingEvent = true;

        /// <summary>
        /// The event being shown. SetEncounter and SetPagingEncounter always read description pages
        /// from here, even when they are handed a copy event.
        /// </summary>
        private GeoscapeEvent _geoEvent;

        /// <summary>
        /// Index into the event's Description list of the page currently shown. ShowEncounter
        /// resets it to 0 and OnChoiceSelected advances it.
        /// </summary>
        private int _encounterTextIndex = 0;

        private bool _hasMission;

        private void Awake()
        {
            // One subscription serves every page, so each press on Continue, a real choice or the
            // closing button arrives in OnChoiceSelected.
            ChoicesButtonController.ChoiceSelected += OnChoiceSelected;

            if (RewardsColorsDef != null)
            {
                // ToHtmlStringRGB gives six hex digits without a hash, so the pattern becomes a
                // rich-text colour tag around the {0} slot.
                PositiveRewardTextPattern = "<color=\"#" + ColorUtility.ToHtmlStringRGB(RewardsColorsDef.PrimaryUIColor) + "\">{0}</color>";
                NegativeRewardTextPattern = "<color=\"#" + ColorUtility.ToHtmlStringRGB(RewardsColorsDef.SecondaryUIColor) + "\">{0}</color>";
            }
        }

        private void Start()
        {
        }

        private void OnDisable()
        {
            if(_hasMission)
            {
                if (NewMissionSoundsEvent.IsValid())
                {
                    NewMissionSoundsEvent.Post(this.gameObject);
                }
                _hasMission = false;
            }
        }

        public void ShowEncounter(GeoscapeEvent geoEvent)
        {
            // Runs before anything else so the narration player is bound to the current view
            // context before any Play call below.
            AudioPlayer.Setup(Context);

            if (OpenEncounterSoundEvent.IsValid())
            {
                OpenEncounterSoundEvent.Post(this.gameObject);
            }

            // A missing title becomes an empty string, so the title label is cleared rather than
            // keeping a previous encounter's text.
            string title = geoEvent.EventData.Title?.Localize() ?? string.Empty;
            string subtitle = string.Empty;

            if (geoEvent.Context.Site != null)
            {
                var factionName = geoEvent.Context.Site.Owner.Def.Name.Localize() ?? "";
                // The subtitle comes from the site: exploration sites use a fixed localized label
                // and other sites show their localized name. Events without a site get an empty
                // subtitle.
                if (geoEvent.Context.Site.Type == GeoSiteType.Exploration)
                {
                    subtitle = ExplorrationSiteEncounterTextKey.Localize();
                }
                else
                {
                    if (string.IsNullOrEmpty(title))
                    {
                        subtitle = string.Format(SiteEncounterTypeTextKey.Localize(), factionName);
                    }
                    subtitle = geoEvent.Context.Site.LocalizedSiteName;
                }
            }

            EncounterTitle.text = title;
            EncounterSubTitle.text = subtitle;

            // Must be reset before paging starts, because SetEncounter and OnChoiceSelected index
            // Description from this value.
            _encounterTextIndex = 0;

            _geoEvent = geoEvent;

            // Background and leader art are only touched when the art collection returns an entry.
            // The leader and its ink group are shown or hidden together, depending on whether the
            // entry has a leader sprite.
            EncounterEventArt eventArt = ArtCollection.GetEventArt(this.Context, _geoEvent);
            if (eventArt != null)
            {
                EncounterBackgroundImage.sprite = eventArt.EventBackground;

                if (eventArt.EventLeader == null)
                {
                    EncunterLeaderGroup.SetActive(false);
                    EncunterLeaderInkGroup.SetActive(false);
                }
                else
                {
                    EncunterLeaderGroup.SetActive(true);
                    EncunterLeaderInkGroup.SetActive(true);

                    EncounterLeaderImage.sprite = eventArt.EventLeader;
                }
            }

            // One description entry means a single page. Two or more start in paging mode, with
            // Continue shown on every page before the last.
            _pagingEvent = _geoEvent.EventData.Description.Count > 1;

            // A lone choice with no outcome text key is applied at once, skipping the choice page,
            // and unless it starts a mission the screen goes straight to the closing page. The last description text stands
            // in for the outcome and the choice's own label becomes the button.
            if(_geoEvent.EventData.Choices.Count == 1 && string.IsNullOrEmpty(_geoEvent.EventData.Choices[0].Outcome.OutcomeText.General.LocalizationKey) )
            {
                // SelectChoice returns true when the choice started a mission, and the dialog has
                // already been finished at that point.
                if (SelectChoice(_geoEvent, _geoEvent.EventData.Choices[0])) return;
                // Plays the narration for the first page here, because SetClosingEncounter passes
                // override text to SetEncounter, which then skips playback.
                AudioPlayer.Play(_geoEvent.EventData.Description[_encounterTextIndex]);
                SetClosingEncounter(_geoEvent, _geoEvent.EventData.Choices[0], true);
            }
            else
            {
                // Draws page 0, either as a Continue page or directly with the event's own
                // choices.
                SetEncounter(_geoEvent, _pagingEvent);
            }
        }

        /// <summary>
        /// Redraws the panel for the page at _encounterTextIndex. Reward lines from an earlier page
        /// are removed first, and narration plays only when no override text is given. With
        /// pagingEvent the text is shown with a single Continue button. Otherwise the description,
        /// or overrideText, is shown with geoEvent's choices. A closing page therefore shows its
        /// copy event's button even though the page lookup still reads _geoEvent.
        /// </summary>
        private void SetEncounter(GeoscapeEvent geoEvent, bool pagingEvent, string overrideText = null)
        {
            ClearTextContainer(SiteEncounterTextContainer);

            EventTextVariation eventText = _geoEvent.EventData.Description[_encounterTextIndex];
            if (overrideText == null)
            {
                AudioPlayer.Play(eventText);
            }

            if (pagingEvent)
            {
                SetPagingEncounter();
            }
            else
            {
                if (overrideText == null)
                {
                    EncounterDescriptionText.text = geoEvent.Context.ReplaceEventTokens(eventText.GetText(geoEvent.Context));
                }
                else
                {
                    EncounterDescriptionText.text = overrideText;
                }

                ChoicesButtonController.SetChoices(Context.ViewerFaction, ChoiceButtonsContainer, ChoiceButtonPrefab, geoEvent);
                // From here on a button press counts as a real choice in OnChoiceSelected and no
                // longer advances a page.
                _pagingEvent = false;
            }

            // For gamepad input the list of selectable elements is rebuilt for the new buttons,
            // and the cursor is moved onto them.
            if(Context.Input.InputType == Base.Input.InputType.Joystick)
            {
                InteractableElementsHolder.RefreshInteractableList();
                Context.View.ForceJoystickCursorToPosition(InteractableElementsHolder, true);
            }
        }

        /// <summary>
        /// The Continue page uses a copy event that shares the flavour, leader and context but has
        /// an empty EventID and only one choice labelled with ContinueTextKey. The copy is only
        /// used to draw the button. A press is still handled as paging because _pagingEvent is
        /// true.
        /// </summary>
        private void SetPagingEncounter()
        {
            EventTextVariation eventText = _geoEvent.EventData.Description[_encounterTextIndex];
            EncounterDescriptionText.text = _geoEvent.Context.ReplaceEventTokens(eventText.GetText(_geoEvent.Context));
            var copyEvent = new GeoscapeEvent(new GeoscapeEventData
            {
                EventID = string.Empty,
                Flavour = _geoEvent.Flavour,
                Leader = _geoEvent.Leader
            }, _geoEvent.Context);
            copyEvent.EventData.Choices = new List<GeoEventChoice>
            {
                new GeoEventChoice
                {
                    Text = ContinueTextKey
                }
            };
            ChoicesButtonController.SetChoices(Context.ViewerFaction, ChoiceButtonsContainer, ChoiceButtonPrefab, copyEvent);
        }

        /// <summary>
        /// Builds the result page for an applied choice. The text is the choice's outcome text, and
        /// when useEventTexts is set and that text is empty, the last description page is used
        /// instead. Tokens are replaced and the result is shown as the only description of a copy
        /// event, with a single closing button.
        /// </summary>
        private void SetClosingEncounter(GeoscapeEvent geoEvent, GeoEventChoice closingChoice, bool useEventTexts = false)
        {
            var copyEvent = new GeoscapeEvent(new GeoscapeEventData
            {
                EventID = string.Empty,
                Flavour = _geoEvent.Flavour,
                Leader = _geoEvent.Leader
            }, _geoEvent.Context);
            string outcomeText = closingChoice.Outcome.OutcomeText.GetText(_geoEvent.Context);
            if(string.IsNullOrEmpty(outcomeText) && useEventTexts)
            {
                outcomeText = geoEvent.EventData.Description.Last().GetText(_geoEvent.Context);
            }
            string eventCloseText = geoEvent.Context.ReplaceEventTokens(outcomeText);
            copyEvent.EventData.Description = new List<EventTextVariation>()
            {
                new EventTextVariation
                {
                    General = new LocalizedTextBind(eventCloseText, true)
                }
            };
            // For the auto-applied single choice, the button keeps that choice's own label.
            // Otherwise, or when that label has no localization key, it reads OKTextKey.
            var eventCloseButton = useEventTexts ? closingChoice.Text : OKTextKey;
            if(string.IsNullOrEmpty(eventCloseButton.LocalizationKey))
            {
                eventCloseButton = OKTextKey;
            }
            // The closing choice is built with only its label set. Clicking it is routed to
            // OnChoiceSelected's branch for choices without an outcome or requirements, which
            // finishes the encounter.
            copyEvent.EventData.Choices = new List<GeoEventChoice>()
            {
                new GeoEventChoice()
                {
                    Text = eventCloseButton
                }
            };

            // Must run before ShowReward, because SetEncounter clears every Text child except the
            // description, and reward lines added earlier would be destroyed.
            SetEncounter(copyEvent, false, eventCloseText);
            GeoFactionRewardApplyResult choiceReward = geoEvent.ChoiceReward.ApplyResult;
            ShowReward(geoEvent, choiceReward);
        }

        /// <summary>
        /// Adds one text line per reward category found in the apply result. It returns at once
        /// when HasRewards is false. Lines appear in the fixed order of the checks below, and
        /// categories that are empty or zero add nothing.
        /// </summary>
        private void ShowReward(GeoscapeEvent geoEvent, GeoFactionRewardApplyResult choiceReward)
        {
            if (!choiceReward.HasRewards())
            {
                return;
            }

            // Each diplomacy change names its target, a haven leader or a faction, and a signed
            // amount. The custom format "+#;-#" gives "+5" for 5 in the positive colour and "-3"
            // for -3 in the negative colour.
            if (choiceReward.Diplomacy.Any())
            {
                foreach (var rewardDiplomacyChange in choiceReward.Diplomacy)
                {
                    string target = null;
                    if (rewardDiplomacyChange.Target is GeoHavenLeader)
                    {
                        target = (rewardDiplomacyChange.Target as GeoHavenLeader).GetName();
                    } else if (rewardDiplomacyChange.Target is GeoFaction)
                    {
                        target = (rewardDiplomacyChange.Target as GeoFaction).ToString();
                    }

                    string value = null;
                    if (rewardDiplomacyChange.Value > 0)
                    {
                        value = string.Format(PositiveRewardTextPattern,
                            rewardDiplomacyChange.Value.ToString("+#;-#"));
                    }
                    else
                    {
                        value = string.Format(NegativeRewardTextPattern,
                            rewardDiplomacyChange.Value.ToString("+#;-#"));
                    }

                    string diplomacyChangedMessage = null;
                    // A leader party uses the two-argument leader message. A faction party also
                    // puts its own name first in the faction message. Any other party type leaves
                    // the message null.
                    if (rewardDiplomacyChange.Party is GeoHavenLeader)
                    {
                        diplomacyChangedMessage = string.Format(
                            EncounterLeaderDiplomacyChangedTextKey.Localize(), target, value);
                    }
                    else if (rewardDiplomacyChange.Party is GeoFaction)
                    {
                        var geoFaction = rewardDiplomacyChange.Party as GeoFaction;
                        diplomacyChangedMessage = string.Format(EncounterFactionDiplomacyChangedTextKey.Localize(),
                            geoFaction.ToString(), target, value);
                    }

                    AddRewardText(diplomacyChangedMessage);
                }
            }


            if (!choiceReward.Items.IsEmpty)
            {
                // One line per stored item, for example "Name x 3", with only the count coloured.
                foreach (var kvp in choiceReward.Items.Items)
                {
                    string rewardText = $"{kvp.Value.CommonItemData.GetDisplayName()} x " +
                        $"{string.Format(PositiveRewardTextPattern, $"{kvp.Value.CommonItemData.Count}")} ";

                    AddRewardText(rewardText);
                }
            }

            if(choiceReward.Units.Any())
            {
                foreach (GeoTacUnit geoTacUnit in geoEvent.ChoiceReward.Units)
                {
                    string unitText = string.Format(RecruitSingleSoldierTextKey.Localize(), geoTacUnit.GetName());
                    AddRewardText(unitText);
                }
            }

            if(choiceReward.Resources.Any())
            {
                // The resource name is looked up in ResourcesList by the resource type's name. The
                // rounded amount is signed with "+#;-#" but always uses the positive colour.
                foreach (ResourceUnit ru in geoEvent.ChoiceReward.Resources)
                {
                    ResourceUnit resourceUnit = ru;
                    string resourceText = ResourcesList.GetDef<ViewElementDef>(resourceUnit.Type.ToString()).DisplayName1.Localize() + " " +
                        string.Format(PositiveRewardTextPattern, resourceUnit.RoundedValue.ToString("+#;-#"));

                    AddRewardText(resourceText);
                }
            }
            // Each revealed site first gets a point-of-interest marker on the globe that lasts
            // POIMarkersDuration. The text lines come from GenerateSitesRewardStrings.
            if (choiceReward.RevealedSites.Any())
            {
                foreach (GeoSite geoSite in geoEvent.ChoiceReward.RevealedSites)
                {
                    Context.View.Markers.AddMarker(geoSite, GlobeMarkerType.SitePointOfInterest, POIMarkersDuration);
                }

                var regions = GenerateSitesRewardStrings(choiceReward.RevealedSites);
                foreach (string region in regions)
                {
                    AddRewardText(region);
                }
            }
            // Only the first value in DamagedAircrafts is shown, however many aircraft it holds.
            if (choiceReward.DamagedAircrafts.Count > 0)
            {
                string damageText = 
                    string.Format(AircraftDamageTextKey.Localize(), choiceReward.DamagedAircrafts.Values.First());
                AddRewardText(damageText);
            }
            if (choiceReward.DamagedSoldiers.Count > 0)
            {
                // Per-soldier values are summed into one figure. For example, entries of 10 and 15
                // show as 25.
                var damage = choiceReward.DamagedSoldiers.Sum(s => s.Value);
                string damageText =
                    string.Format(AircraftSoldiersInjuredTextKey.Localize(), damage);
                AddRewardText(damageText);
            }
            if (choiceReward.TiredSoldiers.Count > 0)
            {
                var tired = choiceReward.TiredSoldiers.Sum(s => s.Value);
                string tiredText =
                    string.Format(AircraftSoldiersTiredTextKey.Localize(), tired);
                AddRewardText(tiredText);
            }
            if (choiceReward.AllSoldiersDamage > 0)
            {
                string damageText =
                    string.Format(AllSoldierInjuredTextKey.Localize(), choiceReward.AllSoldiersDamage);
                AddRewardText(damageText);
            }
            if (choiceReward.AllSoldiersTiredness > 0)
            {
                string damageText = 
                    string.Format(AllSoldierTiredTextKey.Localize(), choiceReward.AllSoldiersTiredness);
                AddRewardText(damageText);
            }
            
            if (choiceReward.SpawnedHavenDefensesAt.Count > 0)
            {
                string damageText = MultipleHavensAttackedTextKey.Localize();
                AddRewardText(damageText);
            }
            // A decrease is shown as a positive number in its own message, so an SDIChange of -2
            // formats SDIDecreaseTextKey with 2.
            if (choiceReward.SDIChange != 0)
            {
                string damageText = choiceReward.SDIChange < 0 ?
                    string.Format(SDIDecreaseTextKey.Localize(), -choiceReward.SDIChange) :
                    string.Format(SDIIncreaseTextKey.Localize(), choiceReward.SDIChange);
                AddRewardText(damageText);
            }
            if (choiceReward.FactionSkillPoints > 0)
            {
                string damageText = 
                    string.Format(AddSkillPointsTextKey.Localize(), choiceReward.FactionSkillPoints);
                AddRewardText(damageText);
            }
            if(choiceReward.DamageZones.Count > 0)
            {
                foreach (var kvp in choiceReward.DamageZones)
                {
                    var zone = kvp.Key;
                    var value = kvp.Value;
                    var zoneName = zone.Def.ViewElementDef.DisplayName1.Localize();
                    string damageText =
                        string.Format(HavenZoneDamageTextKey.Localize(), zoneName, value);
                    AddRewardText(damageText);
                }
            }
            if(choiceReward.ChangeHavenPopulation.Count > 0)
            {
                foreach (var kvp in choiceReward.ChangeHavenPopulation)
                {
                    var haven = kvp.Key;
                    var value = kvp.Value;
                    string damageText =
                        string.Format(HavenPopulationChangeTextKey.Localize(), haven.Site.LocalizedSiteName, value);
                    AddRewardText(damageText);
                }
            }
            if (choiceReward.ChangeMaxDiplomacyState.Count > 0)
            {
                foreach (var kvp in choiceReward.ChangeMaxDiplomacyState)
                {
                    string damageText = 
                        string.Format(NewDiplomaticStateTextKey.Localize(), kvp.Faction.ToString());
                    AddRewardText(damageText);
                }
            }
            // An objective line is added only for factions whose diplomacy state toward the viewer
            // has a point of interest set.
            if(choiceReward.FactionDiplomacyObjectiveChanged.Count > 0)
            {
                foreach (var geoFaction in choiceReward.FactionDiplomacyObjectiveChanged)
                {
                    FactionDiplomacyState diplomacyState = geoFaction.Diplomacy.GetFactionDiplomacyState(Context.ViewerFaction);
                    if (diplomacyState.PointOfInterest != null)
                    {
                        string damageText =
                            string.Format(NewDiplomaticObjectiveTextKey.Localize(), geoFaction.ToString());
                        AddRewardText(damageText);
                    }
                }
            }
            if(choiceReward.NewPhoenixBase != null)
            {
                string damageText =
                            string.Format(NewPhoenixBaseTextKey.Localize(), choiceReward.NewPhoenixBase.Site.LocalizedSiteName);
                        AddRewardText(damageText);
            }
        }

        /// <summary>
        /// Builds the revealed-site lines for each owner group. A site whose EncounterID resolves
        /// to an event definition gets its own line with that event's title. The remaining sites in
        /// the group are counted and summarised in one line labelled from the group's first site:
        /// the owner's name plus the type for havens, or the type alone otherwise.
        /// </summary>
        private List<string> GenerateSitesRewardStrings(IEnumerable<GeoSite> sites)
        {
            var regions = new List<string>();
            foreach (var factionNameGroup in sites.GroupBy(s => s.Owner))
            {
                var revealedCount = 0;
                foreach (var site in factionNameGroup)
                {
                    if(!string.IsNullOrEmpty(site.EncounterID))
                    {
                        GeoscapeEventDef encounterDef = site.GeoLevel.EventSystem.GetEventByID(site.EncounterID);
                        if(encounterDef != null)
                        {
                            regions.Add(string.Format(SiteRevealedTextKey.Localize(), encounterDef.GeoscapeEventData.Title.Localize()));
                            continue;
                        }
                    }
                    revealedCount++;
                }
                if(revealedCount > 0)
                {
                    string regionName = null;
                    var site = factionNameGroup.First();
                    if (site.Type == GeoSiteType.Haven)
                    {
                        regionName = site.Owner.Def.Name.Localize() + " " + site.Type;
                    }
                    else
                    {
                        regionName = site.Type.ToString();
                    }

                    // The choice between the single and multiple message, and the number in it,
                    // come from the whole sites sequence rather than revealedCount. For example, 2
                    // sites overall give MultipleSiteRevealedTextKey with 2.
                    if (sites.Count() == 1)
                    {
                        regionName = string.Format(SiteRevealedTextKey.Localize(), regionName);
                    }
                    else
                    {
                        regionName = string.Format(MultipleSiteRevealedTextKey.Localize(), sites.Count(), regionName);
                    }

                    regions.Add(regionName);
                }

                
            }
            return regions;
        }

        /// <summary>
        /// Single handler for every button. In paging mode it advances the page, and the last page
        /// gets the real choices. For example, with 3 pages: index 1 gives 1 &lt; 2, so Continue is
        /// shown again; index 2 gives 2 &lt; 2, which is false, so the choices appear. Otherwise it
        /// applies the choice, as described below.
        /// </summary>
        private void OnChoiceSelected(GeoEventChoice choice)
        {
            if (_pagingEvent)
            {
                _encounterTextIndex++;
                SetEncounter(_geoEvent, _encounterTextIndex < _geoEvent.EventData.Description.Count - 1);
            }
            else
            {
                AudioPlayer.Play(choice);
                // A choice with neither an outcome nor requirements, such as the closing button,
                // completes the event if needed and ends the encounter.
                if (choice.Outcome == null && choice.Requirments == null)
                {
                    if (!_geoEvent.IsCompleted)
                    {
                        _geoEvent.CompleteEvent(null, Context.ViewerFaction);
                    }

                    FinishEncounter();
                }
                else
                {
                    if (choice.Requirments != null)
                    {
                        // Any required resources are taken from the viewer's wallet before the
                        // outcome is applied. The amount is also reported to the analytics client
                        // when that client is enabled.
                        Context.Level.ViewerFaction.Wallet.Take(choice.Requirments.Resources, OperationReason.Gift);
                        AmplitudeWebClient geoEndTurn = AmplitudeWebClient.Instance;
                        if (geoEndTurn.Enabled)
                        {
                            geoEndTurn.OnResourcesTaken(choice.Requirments.Resources, "Encounter");
                        }
                    }

                    if (choice.Outcome != null)
                    {
                        bool missionStarted = SelectChoice(_geoEvent, choice);
                        if (missionStarted) return;

                        // An outcome with no text and no rewards has nothing to show, so it plays
                        // the cancel sound and closes instead of showing an empty result page.
                        if (string.IsNullOrEmpty(choice.Outcome.OutcomeText?.General.Localize()) && !_geoEvent.ChoiceReward.HasRewards())
                        {
                            if (CancelMissionSoundsEvent.IsValid())
                            {
                                CancelMissionSoundsEvent.Post(this.gameObject);
                            }
                            FinishEncounter();
                            return;
                        }

                        SetClosingEncounter(_geoEvent, choice);
                    }
                }
            }
        }

        /// <summary>
        /// Completes the event with the choice, then reads the mission from _geoEvent's reward
        /// apply result. Both shown callers pass _geoEvent as ev. The return value tells callers
        /// whether the dialog has already been closed for a mission.
        /// </summary>
        private bool SelectChoice(GeoscapeEvent ev, GeoEventChoice choice)
        {
            ev.CompleteEvent(choice, Context.ViewerFaction);
            GeoCustomMission geoCustomMission = _geoEvent.ChoiceReward.ApplyResult.StartMission;
            if (geoCustomMission != null)
            {
                if (StartMissionSoundsEvent.IsValid())
                {
                    StartMissionSoundsEvent.Post(this.gameObject);
                }
                // The encounter is finished before the mission is launched or the deployment
                // screen opens.
                FinishEncounter();

                if(geoCustomMission.SkipDeploymentSelection)
                {
                    // In order to skip deployment we need to create a squad using existing default setup
                    GeoSquad squad = new GeoSquad(geoCustomMission.GetDefaultDeploymentSetup(_geoEvent.Context.Vehicle.Owner, _geoEvent.Context.Vehicle));
                    // Launches straight away with the default setup, built for the event vehicle
                    // and its owner.
                    geoCustomMission.Launch(squad);
                }
                else
                    Context.View.ToDeploymentState(geoCustomMission, _geoEvent.Context.Vehicle);
                // True tells callers to stop, so no closing page is drawn over the mission
                // hand-off.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ends the narration first, then raises EncounterFinished if anyone has subscribed.
        /// </summary>
        private void FinishEncounter()
        {
            AudioPlayer.EndEvent();
            EncounterFinished?.Invoke();
        }

        private void AddRewardText(string localizedRewardText)
        {
            // Each reward line is a new prefab instance under the text container. It stays until
            // the next ClearTextContainer call.
            var rewardGO = Instantiate(EncounterRewardTextPrefab, SiteEncounterTextContainer.transform);
            rewardGO.GetComponent<Text>().text = localizedRewardText;
        }

        /// <summary>
        /// Removes the reward lines: each child that has a Text component, except the description
        /// label. Children without Text stay. Unity's Destroy takes effect after the current frame,
        /// so removing children inside this loop does not disturb it.
        /// </summary>
        private void ClearTextContainer(GameObject container)
        {
            foreach (Transform encounterText in container.transform)
            {
                if (encounterText != EncounterDescriptionText.transform &&
                    encounterText.GetComponent<Text>() != null)
                {
                    Destroy(encounterText.gameObject);
                }
            }
        }
        /// <summary>
        /// Unity calls this in the editor when serialized values change, and it forwards to
        /// ValidateObject.
        /// </summary>
        public void OnValidate()
        {
            ValidateObject();
        }
	}
}
