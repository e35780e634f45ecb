/*
 * Drives one geoscape site's visuals: the icon material, a highlight, haven trade and recruit
 * icons, haven zone addon models, the soldier count for Phoenix bases, addon indicators, and
 * diplomatic and mission overlays. Refresh is the entry point. It runs whenever the GeoSite raises
 * PropertyChanged, a subscription made when the Site getter first finds the component, and it does
 * nothing without a viewer faction from the site's level. Refresh chooses the icon from
 * GeoSiteVisualsDefs.Instance, then updates canvas visibility, addon indicators and mission
 * overlays in that order. Reveal cheat flags override the visibility checks at several points. The
 * addon, diplomatic and mission controllers are instantiated on demand and cached in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Cheats;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoSiteVisualsController : MonoBehaviour
    {
        public GeoSiteSceneDef Definition
        {
            get
            {
                // The Unity null check also fails for a destroyed component, so the lookup is
                // repeated in that case.
                if (!_definition)
                {
                    _definition = GetComponent<GeoSiteSceneDef>();
                }

                return _definition;
            }
        }

        public GeoSite Site
        {
            get
            {
                // The subscription is made only when the cached site is missing, so it is attached
                // once per cached instance. OnDestroy removes it.
                if (!_site)
                {
                    _site = GetComponent<GeoSite>();
                    if (_site)
                    {
                        _site.PropertyChanged += OnPropertyChange;
                    }
                }

                return _site;
            }
        }

        public bool FilteredOut { get; set; }

        public void OnEnable()
        {
            // Unity runs Awake before OnEnable. While no icon material has been applied yet, the
            // icon parent stays hidden.
            if (this._activeVisuals == null)
            {
                this.LocationIconParent.gameObject.SetActive(false);
            }
        }

        public void AddSiteDetailsVisuals(GameObject details)
        {
            this._detailsVisuals.Add(details);
            // Passing false keeps the object's local transform under the new parent. The list
            // count feeds the canvas visibility check.
            details.transform.SetParent(this.LocationDetailsParent, false);
            this.RefreshCanvasVisibility();
        }

        public void RemoveSiteDetailsVisuals(GameObject details)
        {
            this._detailsVisuals.Remove(details);
            // A null parent moves the object to the scene root. This class does not destroy it.
            details.transform.SetParent(null, false);
            this.RefreshCanvasVisibility();
        }

        public bool IsVisivble()
        {
            // ShowEverything bypasses the viewer check. With no viewer, the site counts as not
            // visible.
            if (GeoSitesRevealCheat.ShowEverything)
            {
                return true;
            }
            if (this.Viewer == null || !this.Site.GetVisible(this.Viewer))
            {
                return false;
            }

            return true;
        }

        public void Refresh()
        {
            // Viewer is null whenever Site is null, so past this guard the site component exists.
            if (this.Viewer == null)
            {
                return;
            }
            GeoSite site = this.Site;
            this.RefreshSiteVisuals(site);
            if (site != null)
            {
                this.RefreshCanvasVisibility();
                this.RefreshSiteAddons(site);
                this.RefreshMissionVisuals(site);
            }
        }

        private void RefreshCanvasVisibility()
        {
            GeoSite site = this.Site;
            if (site == null)
            {
                return;
            }
            // The canvas shows only when the site is known to the viewer and has addons or details
            // objects. Example: visible, with 0 addons and one details object, shows the canvas;
            // neither visible nor inspected hides it regardless of content.
            bool knownToViewer = site.GetInspected(this.Viewer) || site.GetVisible(this.Viewer);
            bool hasContent = site.Addons.Count > 0 || this._detailsVisuals.Count > 0;
            if (knownToViewer && hasContent)
            {
                if (!this.CanvasIcons.gameObject.activeSelf)
                {
                    this.CanvasIcons.gameObject.SetActive(true);
                    return;
                }
            }
            else if (this.CanvasIcons.gameObject.activeSelf)
            {
                this.CanvasIcons.gameObject.SetActive(false);
                return;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: an inactive site gets no icon; a site that is not visible
        /// gets the hidden icon only under the cheat; an uninspected site gets the unknown icon
        /// unless the cheat is on. Only then are type and state used.
        /// </summary>
        private void RefreshSiteVisuals(GeoSite site)
        {
            GeoSiteVisualsDefs visualsDefs = GeoSiteVisualsDefs.Instance;
            if (site.IsActiveSite == false)
            {
                this.ReplaceSiteVisuals(null);
                return;
            }
            if (!this.IsVisivble())
            {

                this.ReplaceSiteVisuals(GeoSitesRevealCheat.ShowHiddenSites ? visualsDefs.Hidden : null);
                return;
            }
            if (!site.GetInspected(this.Viewer) && !GeoSitesRevealCheat.ShowUnknownSites)
            {
                this.ReplaceSiteVisuals(visualsDefs.Unknown);
                return;
            }
            if (site.Type == GeoSiteType.PhoenixBase)
            {
                // The base icon depends on ownership and state. A functioning base shows its
                // soldier count, hidden when the count is 0. A destroyed base hides the count, and
                // other states leave the count as it was.
                this.ReplaceSiteVisuals(visualsDefs.GetPhoenixBase(site.IsOwnedByViewer, site.State));
                if (site.State == GeoSiteState.Functioning)
                {
                    int count = site.GetComponent<GeoPhoenixBase>().SoldiersInBase.Count<GeoCharacter>();
                    this.RefreshAvailableSoldiersCount(count != 0, count);
                    return;
                }
                if (site.State == GeoSiteState.Destroyed)
                {
                    this.RefreshAvailableSoldiersCount(false, 0);
                    return;
                }
            }
            else
            {
                if (site.Type == GeoSiteType.Scavenging)
                {
                    this.ReplaceSiteVisuals((site.State == GeoSiteState.Functioning) ? visualsDefs.ScavengingSite : visualsDefs.ScavengingSiteDestroyed);
                    return;
                }
                if (site.Type == GeoSiteType.Exploration)
                {
                    this.ReplaceSiteVisuals((site.State == GeoSiteState.Functioning) ? visualsDefs.ExplorationSite : visualsDefs.ExplorationSiteDestroyed);
                    return;
                }
                if (site.Type == GeoSiteType.MistGenerator)
                {
                    this.ReplaceSiteVisuals(null);
                    return;
                }
                if (site.Type == GeoSiteType.AlienBase)
                {
                    // An alien base whose state is the enum's default value gets no icon.
                    if (site.State == default(GeoSiteState))
                    {
                        this.ReplaceSiteVisuals(null);
                        return;
                    }
                    GeoAlienBase alienBase = site.GetComponent<GeoAlienBase>();
                    this.ReplaceSiteVisuals(visualsDefs.GetAlienBaseByType(alienBase.AlienBaseTypeDef, site.State));
                    return;
                }
                else if (site.Type == GeoSiteType.Haven)
                {
                    // The haven icon depends on the owner faction's def and the state. While
                    // functioning, the detail icons and zone addon models are refreshed; otherwise
                    // the trade and recruit icons are hidden.
                    this.ReplaceSiteVisuals(visualsDefs.GetHavenByFaction(site.Owner.Def, site.State));
                    if (site.State == GeoSiteState.Functioning)
                    {
                        this.RefreshHavenDetailsInformation(this.Viewer, site);
                        this.RefreshHavenZonesVisuals(site);
                    }
                    else
                    {
                        this.HideHavenDetailsInformation();
                    }
                    if (site.State == GeoSiteState.Destroyed)
                    {
                        // A destroyed haven loses the model in each addon slot. Object.Destroy
                        // takes effect at the end of the frame, so the slot still reports a child
                        // until then.
                        if (!this._isSpecialAddonSlotEmpty)
                        {
                            UnityEngine.Object.Destroy(this.SiteSpecialAddonContainer.transform.GetChild(0).gameObject);
                        }
                        if (!this._isUniqueAddonSlotEmpty)
                        {
                            UnityEngine.Object.Destroy(this.SiteUniqueAddonContainer.transform.GetChild(0).gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A slot counts as empty when its container has no children. This class instantiates into
        /// a slot only while it is empty, so it places at most one model there.
        /// </summary>
        private bool _isSpecialAddonSlotEmpty
        {
            get
            {
                return this.SiteSpecialAddonContainer.transform.childCount == 0;
            }
        }

        private bool _isUniqueAddonSlotEmpty
        {
            get
            {
                return this.SiteUniqueAddonContainer.transform.childCount == 0;
            }
        }

        public GeoFaction Viewer
        {
            get
            {
                // Null when the site or its level is missing.
                return this.Site?.GeoLevel?.ViewerFaction;
            }
        }

        public void RefreshAnimations(bool isHighlighted)
        {
            // One highlight instance lives under the icon parent while highlighted. Repeated calls
            // with the same value change nothing.
            if (isHighlighted)
            {
                if (this._highlight == null)
                {
                    this._highlight = UnityEngine.Object.Instantiate<GameObject>(this.HighlightPrefab, this.LocationIconParent);
                    return;
                }
            }
            else if (this._highlight != null)
            {
                UnityEngine.Object.Destroy(this._highlight);
                this._highlight = null;
            }
        }

        /// <summary>
        /// Icons appear only for a Phoenix viewer that has haven analysis unlocked. This method
        /// only switches icons on; HideHavenDetailsInformation switches them off when the haven is
        /// no longer functioning.
        /// </summary>
        private void RefreshHavenDetailsInformation(GeoFaction viewer, GeoSite site)
        {
            GeoHaven haven = site.GetComponent<GeoHaven>();
            if (haven == null)
            {
                return;
            }
            GeoPhoenixFaction geoPhoenixFaction = viewer as GeoPhoenixFaction;
            if (geoPhoenixFaction == null)
            {
                return;
            }
            if (geoPhoenixFaction.HavenAnalysisFunctionalityUnlocked)
            {
                if (geoPhoenixFaction.TradingFunctionalityUnlocked)
                {
                    // Each trading resource the haven offers enables its matching icon.
                    foreach (ResourceType resourceType in GeoSiteVisualsController._tradingResources)
                    {
                        if (haven.DoesOfferResource(resourceType))
                        {
                            switch (resourceType)
                            {
                                case ResourceType.Supplies:
                                    this.SuppliesResourcesIcon.gameObject.SetActive(true);
                                    break;
                                case ResourceType.Tech:
                                    this.TechResourcesIcon.gameObject.SetActive(true);
                                    break;
                                case ResourceType.Materials:
                                    this.MaterialsResourcesIcon.gameObject.SetActive(true);
                                    break;
                            }
                        }
                    }
                }
                if (geoPhoenixFaction.RecruitmentFunctionalityUnlocked && haven.IsRecruitmentEnabled)
                {
                    this.RecruitAvailableIcon.gameObject.SetActive(true);
                    // Material choice: with no recruit, the not-available material; if the
                    // character generator rates the recruit as elite for the haven owner, the
                    // elite material; otherwise the available material.
                    if (haven.AvailableRecruit == null)
                    {
                        this.RecruitAvailableIcon.GetComponent<MeshRenderer>().material = this.RecruitNotAvailableMaterial;
                        return;
                    }
                    if (haven.Site.GeoLevel.CharacterGenerator.CheckForEliteCharacter(haven.Site.Owner, haven.AvailableRecruit))
                    {
                        this.RecruitAvailableIcon.GetComponent<MeshRenderer>().material = this.RecruitEliteAvailableMaterial;
                        return;
                    }
                    this.RecruitAvailableIcon.GetComponent<MeshRenderer>().material = this.RecruitAvailableMaterial;
                }
            }
        }

        private void RefreshHavenZonesVisuals(GeoSite site)
        {
            // Only functioning zones with an addon model count. Unique zones go to the unique slot
            // and other special zones to the special slot; zones that are neither get nothing.
            // Instantiate parents the model at once, so the first match fills a slot and later
            // matches skip it.
            using (IEnumerator<GeoHavenZone> enumerator = site.GetComponent<GeoHaven>().Zones.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GeoHavenZone zone = enumerator.Current;
                    if (!(zone.Def.AddonVisualModel == null) && zone.State == GeoHavenZoneState.Functioning)
                    {
                        if ((zone.Def.IsSpecialZone && zone.Def.IsUnique) || zone.Def.IsUnique)
                        {
                            if (this._isUniqueAddonSlotEmpty)
                            {
                                UnityEngine.Object.Instantiate<GameObject>(zone.Def.AddonVisualModel, this.SiteUniqueAddonContainer.transform);
                            }
                        }
                        else if (zone.Def.IsSpecialZone && this._isSpecialAddonSlotEmpty)
                        {
                            UnityEngine.Object.Instantiate<GameObject>(zone.Def.AddonVisualModel, this.SiteSpecialAddonContainer.transform);
                        }
                    }
                }
            }
        }

        private void HideHavenDetailsInformation()
        {
            this.RecruitAvailableIcon.gameObject.SetActive(false);
            this.TechResourcesIcon.gameObject.SetActive(false);
            this.MaterialsResourcesIcon.gameObject.SetActive(false);
            this.SuppliesResourcesIcon.gameObject.SetActive(false);
        }

        private void RefreshAvailableSoldiersCount(bool showContainer, int count)
        {
            this.SoldiersAvailableIcon.gameObject.SetActive(showContainer);
            this.SoldiersAvailableCountText.gameObject.SetActive(showContainer);
            // The count text is updated even while it is hidden.
            this.SoldiersAvailableCountText.text = count.ToString();
        }

        private void RefreshSiteAddons(GeoSite site)
        {
            if (!site)
            {
                return;
            }
            bool showAddons = false;
            // Addons show only for an inspected site that has at least one. Example: an
            // uninspected site with 2 addons gives false and hides the indicators.
            if (site.GetInspected(this.Viewer))
            {
                showAddons = (site.Addons.Count > 0);
            }
            if (!showAddons && this._addonsController != null)
            {
                this._addonsController.SetVisible(false);
                return;
            }
            GeoSiteVisualsDefs visualsDefs = GeoSiteVisualsDefs.Instance;
            if (this._addonsController == null)
            {
                // When no controller exists yet, one is created even if it will be hidden straight
                // away. It is created once and reused afterwards.
                this._addonsController = UnityEngine.Object.Instantiate<GeoSiteAddonVisualsController>(visualsDefs.AddonVisualsPrefab, this.LocationDetailsParent);
            }
            this._addonsController.SetVisible(showAddons);
            if (showAddons)
            {
                this._addonsController.SetAddons(site.Addons);
            }
        }

        private void RefreshMissionVisuals(GeoSite site)
        {
            if (site.HasDiplomaticObjective)
            {
                // The diplomatic overlay is created once while the site has a diplomatic
                // objective. It is destroyed and its icon hidden when the objective ends.
                if (this._diplomaticObjectiveController == null)
                {
                    this._diplomaticObjectiveController = UnityEngine.Object.Instantiate<GeoDiplomaticObjectiveVisualsController>(GeoSiteVisualsDefs.Instance.DiplomaticObjectiveVisualsPrefab, this.VisualsContainer);
                }
                this._diplomaticObjectiveController.SetDiplomaticObjective(site.DiplomaticObjectiveFaction);
                this.DiplomaticMissionAvailable.gameObject.SetActive(true);
            }
            else if (this._diplomaticObjectiveController != null)
            {
                UnityEngine.Object.Destroy(this._diplomaticObjectiveController.gameObject);
                this._diplomaticObjectiveController = null;
                this.DiplomaticMissionAvailable.gameObject.SetActive(false);
            }
            GeoUpdateableMission geoUpdateableMission = site.ActiveMission as GeoUpdateableMission;
            // The mission overlay needs a visible and inspected site, unless the ShowUnknownSites
            // cheat is on.
            bool canShowMission = (site.GetVisible(this.Viewer) && site.GetInspected(this.Viewer)) || GeoSitesRevealCheat.ShowUnknownSites;
            if (geoUpdateableMission != null && canShowMission)
            {
                if (this._missionVisualsController == null)
                {
                    // The prefab is chosen from the mission present when the overlay is first
                    // created. Afterwards the same instance is reused and retargeted only when the
                    // mission object differs.
                    GeoUpdatedableMissionVisualsController missionPrefab = GeoSiteVisualsDefs.Instance.GetMissionPrefab(geoUpdateableMission);
                    this._missionVisualsController = UnityEngine.Object.Instantiate<GeoUpdatedableMissionVisualsController>(missionPrefab, this.VisualsContainer);
                }
                if (this._missionVisualsController.Mission != geoUpdateableMission)
                {
                    this._missionVisualsController.SetMission(geoUpdateableMission);
                    return;
                }
            }
            else if (this._missionVisualsController)
            {
                UnityEngine.Object.Destroy(this._missionVisualsController.gameObject);
                this._missionVisualsController = null;
            }
        }

        private void ReplaceSiteVisuals(Material material)
        {
            // Reapplying the same material does nothing. A null material hides the icon parent and
            // leaves the renderer's old material in place; the renderer is updated only while the
            // parent is active.
            if (this._activeVisuals != material)
            {
                this._activeVisuals = material;
                this.LocationIconParent.gameObject.SetActive(this._activeVisuals != null);
                if (this.LocationIconParent.gameObject.activeSelf)
                {
                    GeoSiteVisualsController.ReplaceActiveVisuals(this.SiteIconRenderer, material);
                }
            }
        }

        public static void ReplaceActiveVisuals(MeshRenderer iconMesh, Material material)
        {
            iconMesh.material = material;
        }

        private void OnPropertyChange(GeoSiteSceneDef definition)
        {
            this.Refresh();
        }

        private void OnPropertyChange(GeoSite site)
        {
            this.Refresh();
        }

        private void Awake()
        {
            // Outside play mode, changes to the definition trigger Refresh. The icon is cleared
            // either way and _activeVisuals stays null, so OnEnable hides the icon parent.
            if (!Application.isPlaying)
            {
                this.Definition.PropertyChanged += this.OnPropertyChange;
            }
            GeoSiteVisualsController.ReplaceActiveVisuals(this.SiteIconRenderer, null);
        }

        private void OnDestroy()
        {
            if (!Application.isPlaying)
            {
                this.Definition.PropertyChanged -= this.OnPropertyChange;
            }
            // The field is checked directly because going through the Site getter here could
            // subscribe again.
            if (this._site)
            {
                this._site.PropertyChanged -= this.OnPropertyChange;
            }
        }

        private GeoSiteSceneDef _definition;

        private GeoSite _site;

        [LinkableUIAsset]
        public Transform LocationDetailsParent;

        [LinkableUIAsset]
        public Transform LocationIconParent;

        [LinkableUIAsset]
        public Canvas CanvasIcons;

        [LinkableUIAsset]
        public MeshRenderer SiteIconRenderer;

        [LinkableUIAsset]
        public Transform VisualsContainer;

        [LinkableUIAsset]
        public GameObject HighlightPrefab;

        [Header("Site details:")]
        public GameObject SiteSpecialAddonContainer;

        public GameObject SiteUniqueAddonContainer;

        public GameObject RecruitAvailableIcon;

        public Material RecruitEliteAvailableMaterial;

        public Material RecruitAvailableMaterial;

        public Material RecruitNotAvailableMaterial;

        public GameObject TechResourcesIcon;

        public GameObject MaterialsResourcesIcon;

        public GameObject SuppliesResourcesIcon;

        public GameObject DiplomaticMissionAvailable;

        public GameObject SoldiersAvailableIcon;

        public TextMesh SoldiersAvailableCountText;

        private GeoSiteAddonVisualsController _addonsController;

        private GeoSiteType siteType;

        private GameObject _highlight;

        /// <summary>
        /// Material currently applied to the icon; null means no icon is shown.
        /// </summary>
        private Material _activeVisuals;

        private GeoUpdatedableMissionVisualsController _missionVisualsController;

        private GeoDiplomaticObjectiveVisualsController _diplomaticObjectiveController;

        /// <summary>
        /// Order in which trading resources are checked for icons.
        /// </summary>
        private static readonly ResourceType[] _tradingResources = new ResourceType[]
        {
            ResourceType.Supplies,
            ResourceType.Tech,
            ResourceType.Materials
        };

        /// <summary>
        /// Details objects attached through AddSiteDetailsVisuals; a nonzero count helps keep the
        /// canvas visible.
        /// </summary>
        private List<GameObject> _detailsVisuals = new List<GameObject>();
    }
}
