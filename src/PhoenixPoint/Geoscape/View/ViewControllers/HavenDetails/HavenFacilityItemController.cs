/*
 * Renders one haven zone as a row in the haven details screen and wires up the actions the player
 * can take on it. SetFacilityItem is the single entry point: it clears all interaction widgets,
 * caches the haven, zone and the vehicle standing on the site, fills in the zone's state
 * (building, repairing, damaged, no energy or under attack), and builds the recruitment,
 * infiltration, aircraft-theft and trading controls only when the zone is functioning and no haven
 * defense mission is active. Button handlers read the cached fields, so SetFacilityItem must have
 * run before any click. Recruiting and trading change haven state and then call SetFacilityItem
 * again to redraw the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Abilities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.HavenDetails
{
    /// <summary>
    /// Represents object that sets up facility zone detail items in haven details screen.
    /// </summary>
    [Serializable]
    public class HavenFacilityItemController : MonoBehaviour
    {
        /// <summary>
        /// Action that is triggered by end action interaction with <see cref="HavenFacilityItemController"/>.
        /// </summary>
        public Action ForceHavenInfoRefresh;

        /// <summary>
        /// Raised with the cached zone when the infiltrate button is clicked; the listener decides
        /// what to launch.
        /// </summary>
        public Action<GeoHavenZone> InfiltrateZoneSelected;

        /// <summary>
        /// Raised without arguments when the defend button is clicked; the button only appears for
        /// the zone targeted by the active defense mission.
        /// </summary>
        public Action DefendZoneSelected;

        /// <summary>
        /// Raised with the cached zone when the steal aircraft button is clicked.
        /// </summary>
        public Action<GeoHavenZone> StealAircraftSelected;

        public Image FacilityIconImage;

        public Text FacilityNameText;

        public Image FacilitySlidingArtImage;

        public UIColorController FacilityIconColorController;

        [Header("Facility information")]
        public GameObject FacilityInfoGroup;

        public Image InfoStateIconImage;

        public Text InfoZoneStateText;

        public Slider FacilityActivityProgressBar;

        public LocalizedTextBind InfoTimeRemainingTextKey;

        public LocalizedTextBind InfoNoEnergyTextKey;

        public LocalizedTextBind InfoDamagedZoneTextKey;

        [Header("Facility under attack group")]
        public GameObject FacilityUnderAttackGroup;

        public Text UnderAttackText;

        public Image DefenderFactionIconImage;

        public Text DefenderHavenPowerText;

        public Image AttackerFactionIcon;

        public Text AttackerPowerText;

        [Header("Facility under attack group")]
        public Sprite FacilityDamagedIcon;

        public Sprite FacilityBuildingIcon;

        public Sprite FacilityRepairingIcon;

        public Sprite FacilityNoEnergyIcon;

        public GameObject FacilityUnderAttackFrame;

        [Header("Special Zone objects")]
        public Image FacilitySlidingSpecialArtImage;

        public GameObject FacilitySpecialZoneGroup;

        [Header("Facility construction related objects")]
        public GameObject FacilityConstructionGroup; 

        public Text ConstructionLeftText;

        public Image ConstructionMaskImage;
        
        public RectTransform ConstructionProgressSlider;

        [Header("Zone recruitment")]
        public GameObject ZoneRecruitmentGroup;

        public ActorClassIconElement RecruitClassIconImage;

        public Text RecruitName;

        public Text RecruitLevel;

        public Text RecruitmentMaterialCost;

        public Text RecruitmentTechCost;

        public Text RecruitmentSuppliesCost;

        [Header("Zone trade")]
        public List<HavenTradingEntryController> TradingOffers;

        [Header("Facility interactions")]
        public GameObject InteractionButtonsGroup;

        public PhoenixGeneralButton SpecialButton;
        
        public PhoenixGeneralButton DefendButton;

        public PhoenixGeneralButton RecruitButton;

        public PhoenixGeneralButton InfiltrateButton;

        public PhoenixGeneralButton StealAircraftButton;

        public UITooltipText ZoneTooltip;

        public UITooltipText RecruitButtonErrorTooltip;

        public UITooltipText InfiltrateButtonErrorTooltip;

        [Header("Facility interactions error tooltips")]
        public LocalizedTextBind RecruitButtonErrorNoResourcesTextKey;

        public LocalizedTextBind RecruitButtonErrorNoSpaceTextKey;

        public LocalizedTextBind RecruitButtonErrorNeedVehicleTextKey;

        public LocalizedTextBind TradeButtonErrorNeedVehicleTextKey;

        public LocalizedTextBind InfiltrateButtonErrorNeedVehicleTextKey;

        /// <summary>
        /// Art returned by the zone, reused by the sliding art, the special art and the
        /// construction mask images.
        /// </summary>
        private Sprite _zoneVisualArt;

        private GeoHaven _haven;

        private GeoHavenZone _zone;

        /// <summary>
        /// Vehicle the geoscape view reports on the haven's site; used to gate defend, infiltrate,
        /// steal aircraft and trade, and may be null.
        /// </summary>
        private GeoVehicle _vehicleOnSite;

        /// <summary>
        /// Subscribes once per component, so one controller can be refilled many times through
        /// SetFacilityItem without stacking handlers.
        /// </summary>
        private void Awake()
        {
            SpecialButton.PointerClicked += OnSpecialButtonClicked;
            DefendButton.PointerClicked += OnDefendButtonClicked;
            RecruitButton.PointerClicked += OnRecruitButtonClicked;
            InfiltrateButton.PointerClicked += OnInfiltrateButtonClicked;
            StealAircraftButton.PointerClicked += OnStealAircraftButtonClicked;

            // Every trading entry shares one handler; the entry passed back tells which offer was
            // accepted.
            foreach (HavenTradingEntryController havenTradingEntryController in TradingOffers)
            {
                havenTradingEntryController.AcceptTrading += OnAcceptTrading;
            }
        }

        /// <summary>
        /// Sets up provided facility zone.
        /// </summary>
        /// <param name="site">Haven site linked to the facility zone .</param>
        /// <param name="zone">Facilitity zone displayed by this <see cref="HavenFacilityItemController"/>.</param>
        public void SetFacilityItem(GeoSite site, GeoHavenZone zone)
        {
            // Hides every button, trading offer and the recruitment group first, so a reused row
            // never keeps controls from the zone it showed before; later steps only switch on what
            // applies.
            ClearInteractions();
            _haven = site.GetComponent<GeoHaven>();
            _zone = zone;
            // The vehicle is looked up through the zone's own haven site, not through the site
            // argument.
            _vehicleOnSite = _zone.Haven.Site.GeoLevel.View.GetVehicleOnSite(_zone.Haven.Site);
            FacilityIconColorController.UseSecondaryColor = false;
            FacilityIconColorController.WarningActive = false;
            // Collapses the construction bar so it only grows again if the zone is building or
            // repairing.
            ConstructionProgressSlider.sizeDelta = Vector2.zero;


            _zoneVisualArt = zone.GetZoneArt();

            SetFacilityInfo();

            // Interactions are skipped during a haven defense mission and for zones not in the
            // Functioning state; in those cases only the defend button set up in SetFacilityInfo
            // can be visible.
            if (_haven.Site.ActiveMission == null || !(_haven.Site.ActiveMission is GeoHavenDefenseMission))
            {
                if (_zone.State == GeoHavenZoneState.Functioning)
                {
                    SetFacilityInteractions();
                }
            }

            // Applied last, after SetFacilityInfo and SetFacilityInteractions may have turned on
            // the warning or secondary color.
            FacilityIconColorController.UpdateColor();
        }

        /// <summary>
        /// Fills the name, icons, tooltip and state widgets from the cached zone; later branches
        /// override visibility set by earlier ones, so the order of the blocks matters.
        /// </summary>
        private void SetFacilityInfo()
        {
            FacilityNameText.text = _zone.Def.ViewElementDef.DisplayName1.Localize();

            FacilityIconImage.sprite = _zone.Def.ViewElementDef.SmallIcon;
            FacilitySlidingArtImage.sprite = _zoneVisualArt;
            FacilitySlidingSpecialArtImage.sprite = _zoneVisualArt;
            ConstructionMaskImage.sprite = _zoneVisualArt;
            ConstructionLeftText.gameObject.SetActive(true);
            ZoneTooltip.TipText = SetZoneTooltip();

            // Operational zones hide all status groups; otherwise the info group is shown and the
            // construction group keeps whatever state it had until the state branches below switch
            // it on.
            if (_zone.IsOperational)
            {
                FacilityInfoGroup.gameObject.SetActive(false);
                FacilityUnderAttackGroup.gameObject.SetActive(false);
                FacilityConstructionGroup.gameObject.SetActive(false);
            }
            else
            {
                FacilityInfoGroup.gameObject.SetActive(true);
                FacilityUnderAttackGroup.gameObject.SetActive(false);
            }

            bool isUnderAttack = false;
            // Only the zone the defense mission attacks gets the under-attack group; other zones
            // in a haven under attack fall through to the normal state display.
            if (_haven.Site.ActiveMission != null && _haven.Site.ActiveMission is GeoHavenDefenseMission)
            {
                var geoMission = (GeoHavenDefenseMission) _haven.Site.ActiveMission;
                if (geoMission.AttackedZone == _zone)
                {
                    FacilityUnderAttackGroup.gameObject.SetActive(true);
                    FacilityConstructionGroup.gameObject.SetActive(false);
                    FacilityIconColorController.WarningActive = true;
                    FacilityIconColorController.UseSecondaryColor = false;

                    FacilityUnderAttackFrame.gameObject.SetActive(true);

                    ConstructionLeftText.gameObject.SetActive(false);

                    // Power values shown are the mission's friendly deployment points for each
                    // side, next to the attacker's and the haven owner's faction icons.
                    GeoFaction attackerFaction = _haven.Site.GeoLevel.GetFaction(geoMission.AttackerFaction);

                    AttackerFactionIcon.sprite = attackerFaction.Def.GeoFactionViewDef.FactionIcon;
                    AttackerPowerText.text = geoMission.FriendlyAttackerDeploymentPoints.ToString();
                    DefenderFactionIconImage.sprite = _haven.Site.Owner.Def.GeoFactionViewDef.FactionIcon;
                    DefenderHavenPowerText.text = geoMission.FriendlyDefenderDeploymentPoints.ToString();

                    DefendButton.gameObject.SetActive(true);

                    // With no vehicle on site the ability is null and the defend button stays
                    // visible but not interactable.
                    LaunchMissionAbility missionAbility =
                        _vehicleOnSite?.GetAbility<LaunchMissionAbility>();

                    DefendButton.SetInteractable(missionAbility != null && missionAbility.CanBeActivated);

                    // Suppresses the building and repairing displays below so they do not cover
                    // the attack group; the damaged branch still runs.
                    isUnderAttack = true;

                    
                }
            }

            // Health fraction from 0 to 1; for example 30 of 120 gives 0.25. Health at or below
            // zero leaves it at 0.
            float repairStateRatio = 0;

            if (_zone.Health.Value > 0)
            {
                repairStateRatio = Mathf.Clamp01(_zone.Health.Value / _zone.Health.Max);
            }

            // Days left is missing health divided by the haven's total production: with Max 100,
            // Value 75 and Production 10, hp is 25 and the integer division 25 / 10 gives 2. Full
            // health leaves it at 0.
            var daysLeft = 0;
            if (_zone.Health.Value < _zone.Health.Max)
            {


                int hp = Mathf.RoundToInt(_zone.Health.Max - _zone.Health.Value);
                int prod = _haven.ZonesStats.GetTotalHavenOutput().Production;

                if (prod > 0)
                {
                    daysLeft = Mathf.RoundToInt(hp / prod);
                }
                else
                {
                    // Shown when the haven has no positive production, which also keeps the
                    // division from running with zero.
                    daysLeft = 9999;
                }
                
            }

            // For the example above with a ratio of 0.75 this reads "2d, 75%".
            string daysLeftText = $"{daysLeft}d, {Mathf.Round(repairStateRatio * 100)}%";

            Sprite stateSprite = null;
            // Building zones show the construction group with days left instead of the info icon,
            // text and progress bar.
            if (_zone.State == GeoHavenZoneState.Building && !isUnderAttack)
            {
                
                stateSprite = this.FacilityBuildingIcon;
                InfoZoneStateText.gameObject.SetActive(false);
                InfoStateIconImage.gameObject.SetActive(false);
                FacilityActivityProgressBar.gameObject.SetActive(false);

                ConstructionLeftText.text = daysLeftText;


                // Bar height scales the slider rect's y value by the health fraction; an x of zero
                // in sizeDelta keeps the width given by the anchors.
                float progress = ConstructionProgressSlider.rect.y * repairStateRatio;

                ConstructionProgressSlider.sizeDelta = new Vector2(0, progress);

                FacilityConstructionGroup.SetActive(true);
                


            }
            else if (_zone.State == GeoHavenZoneState.Damaged)
            {
                stateSprite = FacilityDamagedIcon;

                // Shows the missing share, the complement of the health percent: a ratio of 0.25
                // rounds to 25, so the text gets 75 in its format placeholder.
                var damagedPerc = (100 - Mathf.RoundToInt(repairStateRatio * 100));
                InfoZoneStateText.gameObject.SetActive(true);
                InfoZoneStateText.text = string.Format(InfoDamagedZoneTextKey.Localize(), damagedPerc);
                InfoStateIconImage.gameObject.SetActive(true);
                FacilityActivityProgressBar.gameObject.SetActive(true);



            } else if (_zone.State == GeoHavenZoneState.Repairing && !isUnderAttack)
            {
                stateSprite = FacilityRepairingIcon;


                InfoZoneStateText.gameObject.SetActive(false);
                InfoStateIconImage.gameObject.SetActive(false);
                FacilityActivityProgressBar.gameObject.SetActive(false);

                ConstructionLeftText.text = daysLeftText;
               
 
                float progress = ConstructionProgressSlider.rect.y * repairStateRatio;

                ConstructionProgressSlider.sizeDelta = new Vector2(0, progress);

                FacilityConstructionGroup.SetActive(true);
                
            }else if (_zone.State == GeoHavenZoneState.Functioning && !_zone.IsOperational)
            {
                stateSprite = FacilityNoEnergyIcon;

               
               

                InfoZoneStateText.gameObject.SetActive(false);
                InfoStateIconImage.gameObject.SetActive(false);

                ConstructionLeftText.text = daysLeftText;
                
            }

            // No matching state leaves the icon, days text and state text hidden, so an
            // operational zone shows no status at all.
            if (stateSprite == null)
            {
                InfoStateIconImage.gameObject.SetActive(false);
                ConstructionLeftText.gameObject.SetActive(false);
                InfoZoneStateText.gameObject.SetActive(false);
            }
            else
            {
                InfoStateIconImage.sprite = stateSprite;
            }

            // Set in every case, even when the bar itself is hidden.
            FacilityActivityProgressBar.value = repairStateRatio;
        }

        /// <summary>
        /// Builds the player's actions for the zone; runs only for functioning zones outside a
        /// defense mission, after ClearInteractions has hidden everything.
        /// </summary>
        private void SetFacilityInteractions()
        {
            GeoPhoenixFaction geoPhoenixFaction = null;

            if (_haven.Site.GeoLevel.ViewerFaction is GeoPhoenixFaction)
            {
                geoPhoenixFaction = (GeoPhoenixFaction) _haven.Site.GeoLevel.ViewerFaction;
            }

            // Recruitment checks for any Phoenix vehicle among the site's vehicles, while
            // infiltration, theft and trading use the single vehicle cached from the view.
            bool anyVehicle = _haven.Site.Vehicles.Any(v => v.Owner == geoPhoenixFaction);

            // Recruitment needs the faction feature unlocked, recruitment enabled at the haven,
            // and a zone that offers normal or elite recruits.
            if (geoPhoenixFaction.RecruitmentFunctionalityUnlocked && _haven.IsRecruitmentEnabled)
            {
                if (_zone.Def.ProvidesEliteRecruitment || _zone.Def.ProvidesRecruitment)
                {
                    ZoneRecruitmentGroup.SetActive(true);
                    RecruitButton.gameObject.SetActive(true);
                    RecruitButtonErrorTooltip.gameObject.SetActive(false);
                    // No recruit available hides the recruit details and leaves the button visible
                    // but disabled.
                    if (_haven.AvailableRecruit == null)
                    {
                        ZoneRecruitmentGroup.SetActive(false);
                        RecruitButton.SetInteractable(false);
                    }
                    else if (!anyVehicle)
                    {
                        ZoneRecruitmentGroup.gameObject.SetActive(true);
                        SetRecruitmentGroup(geoPhoenixFaction);
                        RecruitButtonErrorTooltip.TipKey = RecruitButtonErrorNeedVehicleTextKey;
                        RecruitButtonErrorTooltip.gameObject.SetActive(true);
                        RecruitButton.SetInteractable(false);
                    }
                    else
                    {
                        ZoneRecruitmentGroup.gameObject.SetActive(true);
                        ResourcePack cost = SetRecruitmentGroup(geoPhoenixFaction);
                        // The cost returned by SetRecruitmentGroup is the same pack used for the
                        // affordability check, so the shown and checked costs match.
                        bool canBeRecruited = geoPhoenixFaction.CanRecruitCharacter(_haven.AvailableRecruit, cost);
                        RecruitButton.SetInteractable(canBeRecruited);
                        RecruitButton.ResetButtonAnimations();
                        if (!canBeRecruited)
                        {
                            // When recruiting fails, missing resources selects the no resources
                            // message; otherwise the failure is reported as no space.
                            if (!geoPhoenixFaction.Wallet.HasResources(cost))
                            {
                                RecruitButtonErrorTooltip.TipKey = RecruitButtonErrorNoResourcesTextKey;
                            }
                            else
                            {
                                RecruitButtonErrorTooltip.TipKey = RecruitButtonErrorNoSpaceTextKey;
                            }

                            RecruitButtonErrorTooltip.gameObject.SetActive(true);
                        }
                    }
                }
                else
                {
                    ZoneRecruitmentGroup.SetActive(false);
                }
            }
            else
            {
                ZoneRecruitmentGroup.SetActive(false);
            }

            // The infiltrate button appears only if the haven lists incursion missions for this
            // zone and the viewer's faction; it is clickable only with a vehicle on site.
            if (_haven.GetIncursionMissionsForZone(_zone, _haven.Site.GeoLevel.ViewerFaction).Any())
            {
                InfiltrateButton.gameObject.SetActive(true);
                if (!_vehicleOnSite)
                {
                    InfiltrateButtonErrorTooltip.TipKey = InfiltrateButtonErrorNeedVehicleTextKey;
                    InfiltrateButtonErrorTooltip.gameObject.SetActive(true);
                }
                else
                {
                    InfiltrateButtonErrorTooltip.gameObject.SetActive(false);
                }

                InfiltrateButton.SetInteractable(_vehicleOnSite);
            }

            StealAircraftMissionTypeDef stealAircraftMissionTypeDef = _haven.GetAvailableStealAircraftMission();

            // Aircraft theft needs a mission offered by the haven that this zone's definition also
            // lists as available.
            if (stealAircraftMissionTypeDef != null && _zone.Def.AvailableMissions.Contains(stealAircraftMissionTypeDef))
            {
                StealAircraftButton.gameObject.SetActive(true);
                StealAircraftButton.SetInteractable(_vehicleOnSite);
            }

            // Trading appears on zones that produce food, production or research once trading is
            // unlocked.
            if (geoPhoenixFaction.TradingFunctionalityUnlocked && 
                (_zone.Def.ProvidesFood > 0 || _zone.Def.ProvidesProduction > 0  || _zone.Def.ProvidesResearch > 0))
            {
                List<HavenTradingEntry> tradingEntries = _haven.GetResourceTrading();

                var sortedTradingEntries = new List<HavenTradingEntry>();
                // Only one resource type is listed, chosen in the order food, production,
                // research: a zone producing both food and research shows only supplies offers.
                if (_zone.Def.ProvidesFood>0)
                {
                    sortedTradingEntries.AddRange(tradingEntries.Where(e => e.HavenOffers == ResourceType.Supplies));
                }
                else if (_zone.Def.ProvidesProduction > 0)
                {
                    sortedTradingEntries.AddRange(tradingEntries.Where(e => e.HavenOffers == ResourceType.Materials));
                }
                else if (_zone.Def.ProvidesResearch > 0)
                {
                    sortedTradingEntries.AddRange(tradingEntries.Where(e => e.HavenOffers == ResourceType.Tech));
                }

                // Entry i is shown in TradingOffers[i], so the list must hold at least as many
                // controllers as matching entries; spare controllers stay hidden from
                // ClearInteractions.
                for (int i = 0; i < sortedTradingEntries.Count; i++)
                {
                    TradingOffers[i].gameObject.SetActive(true);
                    TradingOffers[i].SetTradingEntry(
                        _haven.Site.GeoLevel.View.GetProperResourceViewElementDef(sortedTradingEntries[i].HavenWants), 
                        _haven.Site.GeoLevel.View.GetProperResourceViewElementDef(sortedTradingEntries[i].HavenOffers), _haven,
                        sortedTradingEntries[i]);

                    // Without a vehicle on site each offer is still displayed but its trade button
                    // is disabled with the need-vehicle tooltip.
                    if (!_vehicleOnSite)
                    {
                        TradingOffers[i].TradeButton.SetInteractable(false);
                        TradingOffers[i].ErrorTooltip.TipKey = TradeButtonErrorNeedVehicleTextKey;
                        TradingOffers[i].ErrorTooltip.gameObject.SetActive(true);
                    }
                    else
                    {
                        TradingOffers[i].ErrorTooltip.gameObject.SetActive(false);
                    }
                }
            }

            // Only zones that are both special and unique get the special art group and the
            // secondary icon color.
            if (_zone.Def.IsSpecialZone && _zone.Def.IsUnique)
            {
                FacilitySpecialZoneGroup.gameObject.SetActive(true);
                FacilityIconColorController.UseSecondaryColor = true;
                
            }
        }

        /// <summary>
        /// Returns the zone description, with one extra line for a New Jericho, Anu or Synedrion
        /// owner; any other owner gets the base text alone.
        /// </summary>
        private string SetZoneTooltip()
        {
            string zoneDescription = _zone.Def.ViewElementDef.Description.Localize();

            if (_haven.Site.Owner == _haven.Site.GeoLevel.NewJerichoFaction)
            {
                zoneDescription += Environment.NewLine + _zone.Def.NewJerichoZoneDescription.Localize();
            }
            else if (_haven.Site.Owner == _haven.Site.GeoLevel.AnuFaction)
            {
                zoneDescription += Environment.NewLine + _zone.Def.AnuZoneDescription.Localize();
            }
            else if (_haven.Site.Owner == _haven.Site.GeoLevel.SynedrionFaction)
            {
                zoneDescription += Environment.NewLine + _zone.Def.SynedrionZoneDescription.Localize();
            }

            return zoneDescription;
        }

        /// <summary>
        /// Fills the recruit's class icons, name, level and per-resource costs, and returns the
        /// cost so the caller can test affordability with the same numbers.
        /// </summary>
        private ResourcePack SetRecruitmentGroup(GeoPhoenixFaction geoPhoenixFaction)
        {
            RecruitClassIconImage.SetClassIcons(_haven.AvailableRecruit.GetClassViewElementDefs());
            RecruitName.text = _haven.AvailableRecruit.GetName();
            // Recruits without level progression show an empty level field.
            if (_haven.AvailableRecruit.LevelProgression != null)
            {
                RecruitLevel.text = _haven.AvailableRecruit.LevelProgression.Level.ToString();
            }
            else
            {
                RecruitLevel.text = string.Empty;
            }

            ResourcePack recruitCost = _haven.GetRecruitCost(geoPhoenixFaction);
            // Each cost field shows the rounded amount for one resource type from the pack.
            RecruitmentMaterialCost.text = recruitCost.ByResourceType(ResourceType.Materials).RoundedValue.ToString();
            RecruitmentTechCost.text = recruitCost.ByResourceType(ResourceType.Tech).RoundedValue.ToString();
            RecruitmentSuppliesCost.text = recruitCost.ByResourceType(ResourceType.Supplies).RoundedValue.ToString();

            return recruitCost;
        }

        private void OnSpecialButtonClicked()
        {
        }

        private void OnDefendButtonClicked()
        {
            DefendZoneSelected?.Invoke();
        }

        private void OnRecruitButtonClicked()
        {
            // The selected actor is passed only if it is a vehicle; otherwise the cast yields
            // null.
            GeoVehicle selectedActor = _haven.Site.GeoLevel.View.SelectedActor as GeoVehicle;
            _haven.TakeRecruit(selectedActor);
            // Redraws this row so the taken recruit and changed costs or resources are reflected.
            SetFacilityItem(_haven.Site, _zone);
        }

        private void OnInfiltrateButtonClicked()
        {
            InfiltrateZoneSelected?.Invoke(_zone);
        }

        private void OnStealAircraftButtonClicked()
        {
            StealAircraftSelected?.Invoke(_zone);
        }

        private void OnAcceptTrading(HavenTradingEntry entry)
        {
            // Each accepted offer trades a quantity of 1 for the viewer's faction.
            _haven.TradeResource(_haven.Site.GeoLevel.ViewerFaction, entry, 1);
            // The offer is updated through a ref argument after the trade.
            _haven.UpdateTradingOffer(ref entry);
            // Redraws this row and then asks the owner to refresh the haven info, since the trade
            // changes resources shown outside this item.
            SetFacilityItem(_haven.Site, _zone);
            ForceHavenInfoRefresh?.Invoke();
        }

        private void ClearInteractions()
        {
            // The group container stays active; individual buttons under it are hidden one by one
            // and re-enabled by SetFacilityInfo and SetFacilityInteractions.
            InteractionButtonsGroup.SetActive(true);
            FacilityUnderAttackFrame.gameObject.SetActive(false);
            DefendButton.gameObject.SetActive(false);
            InfiltrateButton.gameObject.SetActive(false);
            StealAircraftButton.gameObject.SetActive(false);
            foreach (HavenTradingEntryController tradingEntryController in TradingOffers)
            {
                tradingEntryController.gameObject.SetActive(false);
            }

            RecruitButton.gameObject.SetActive(false);
            ZoneRecruitmentGroup.gameObject.SetActive(false);
            SpecialButton.gameObject.SetActive(false);
        }
    }
}
