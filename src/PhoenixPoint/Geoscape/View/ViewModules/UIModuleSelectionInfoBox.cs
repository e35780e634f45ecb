/*
 * Builds and animates the hover tooltip for geoscape sites. SetActorInfo is the entry point: it
 * calls ClearSelectionInfo to hide every widget, then, for a GeoSite the viewer faction can see,
 * SetGeoSiteInfo picks one Set… method by inspection state and site type, and that method switches
 * on only the widgets it fills. The panel is placed at the tooltip position, shifted by
 * field-of-view curves, and Update fades it in after a delay or fades it out, driven by
 * _showTooltip and _currentAppear. Awake builds ten diplomacy pips per row, which SetHaven later
 * recolours through FillDiplomacy. _site is remembered so the next clear can hide that site's
 * range indicator.
 */
using Base.Localization;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
  public class UIModuleSelectionInfoBox : UIModuleBehavior
  {
    [Header("Linkable objects")]
    [LinkableUIAsset]
    public GameObject SelectionInfoParentObject;
    [LinkableUIAsset]
    public GameObject BaseInformation;
    [LinkableUIAsset]
    public Text SiteTittleText;
    [LinkableUIAsset]
    public Text AlienBaseDescription;
    [LinkableUIAsset]
    public Text SiteFactionText;
    [LinkableUIAsset]
    public Image SiteDiplomacyLeaderFactionIcon;
    [LinkableUIAsset]
    public GameObject DiplomaticRowParentObject;
    [LinkableUIAsset]
    public GameObject LeaderDiplomacyPositiveRow;
    [LinkableUIAsset]
    public GameObject LeaderDiplomacyNegativeRow;
    [LinkableUIAsset]
    public GameObject DiplomacyDiplayPipPrefab;
    [LinkableUIAsset]
    public Text LeaderNameText;
    [LinkableUIAsset]
    public Text LeaderMottoText;
    [LinkableUIAsset]
    public Text SitePopulationText;
    [LinkableUIAsset]
    public Text SitePopulationLostText;
    [LinkableUIAsset]
    public Text RecruitAvailableText;
    [LinkableUIAsset]
    public Text SiteAttackedByText;
    [LinkableUIAsset]
    public Text SiteAttackingForceText;
    [LinkableUIAsset]
    public Text SiteDefendingForceText;
    [LinkableUIAsset]
    public Text SiteSoldierQuantityText;
    [LinkableUIAsset]
    public Text AlienBaseOperationRangeText;
    [LinkableUIAsset]
    public Text HavenScreenResearchNeededText;
    [LinkableUIAsset]
    public GameObject MissionContainer;
    [LinkableUIAsset]
    public Text ActiveMissionText;
    [LinkableUIAsset]
    public Text ActiveMissionSummary;

    /// <summary>
    /// Update uses AppearTime as a delay: _currentAppear grows by deltaTime * AppearSpeed, and
    /// alpha only starts rising, at FadeSpeed per second, once _currentAppear reaches AppearTime.
    /// </summary>
    [Header("Tooltip settings")]
    public float AppearTime;
    public float AppearSpeed;
    public float FadeSpeed;
    public CanvasGroup PanelAlpha;
    /// <summary>
    /// Both curves are sampled with the camera fov in SetActorInfo, and the results are added to
    /// the panel's anchored position. For example, if CenterXOffset gives 40 at the current fov,
    /// the panel sits 40 units right of the tooltip anchor.
    /// </summary>
    public AnimationCurve CenterXOffset;
    public AnimationCurve CenterYOffset;

    [Header("Translation keys")]
    public LocalizedTextBind SoldierAmountTextKey;
    public LocalizedTextBind DestroyedSiteTextKey;
    public LocalizedTextBind HavenNameTextKey;
    public LocalizedTextBind LeaderNameTextKey;
    public LocalizedTextBind SitePopulationTextKey;
    public LocalizedTextBind AttackedByTextKey;
    public LocalizedTextBind AttackerForcePointTextKey;
    public LocalizedTextBind DefendersForcePointTextKey;
    public LocalizedTextBind UnexploredSiteTextKey;
    public LocalizedTextBind ScavengingSiteTextKey;
    public LocalizedTextBind ExplorationSiteTextKey;
    public LocalizedTextBind OperationalRangeTextKey;
    private GeoscapeViewContext _context;
    /// <summary>
    /// Holds the last site whose details were shown. It is kept after the tooltip hides so
    /// ClearSelectionInfo can turn that site's range indicator off. It is set only by
    /// SetGeoSiteInfo, so it keeps its old value when a site is not visible.
    /// </summary>
    private GeoSite _site;
    private bool _showTooltip = false;
    /// <summary>
    /// Fade-in timer shared by SetActorInfo and Update. Only Update resets it to zero, and only
    /// while the tooltip is hidden.
    /// </summary>
    public float _currentAppear;


    /// <summary>
    /// Removes any pips placed in the prefab and creates exactly ten per row. FillDiplomacyRow caps
    /// at ten and reads pips by child index, so it depends on this count.
    /// </summary>
    private void Awake()
    {
      this.ClearRow(this.LeaderDiplomacyPositiveRow);
      this.ClearRow(this.LeaderDiplomacyNegativeRow);
      this.FillDiplomacyPips(10, this.LeaderDiplomacyNegativeRow);
      this.FillDiplomacyPips(10, this.LeaderDiplomacyPositiveRow);
    }

    /// <summary>
    /// Each call starts from a fully cleared panel. Non-site actors just start the fade-out. For a
    /// site that is not visible, the fade still starts, but no content widget is switched on.
    /// </summary>
    public void SetActorInfo(GeoscapeViewContext context, GeoActor actor, Vector3 tooltipPosition, float fov)
    {
      this._context = context;
      this.ClearSelectionInfo();
      if (actor is GeoSite)
      {
        GeoSite site = (GeoSite) actor;
        if (site.GetVisible(this._context.ViewerFaction))
          this.SetGeoSiteInfo(site);
        // Alpha restarts at zero on every call. _currentAppear is not reset here, so when the
        // cursor moves from one site to another without hiding, the delay is already used up and
        // the fade-in starts at once.
        this.PanelAlpha.alpha = 0.0f;
        this._showTooltip = true;
        // The root goes to the tooltip position with z flattened to zero.
        this.gameObject.GetComponent<RectTransform>().position = new Vector3(tooltipPosition.x, tooltipPosition.y, 0.0f);
        RectTransform panelTransform = this.PanelAlpha.gameObject.GetComponent<RectTransform>();
        // The anchored position is zeroed first, so the fov offsets replace the previous call's
        // offsets instead of adding to them.
        panelTransform.anchoredPosition = (Vector2) new Vector3(0.0f, 0.0f, 0.0f);
        panelTransform.anchoredPosition = (Vector2) new Vector3(panelTransform.anchoredPosition.x + this.CenterXOffset.Evaluate(fov), panelTransform.anchoredPosition.y + this.CenterYOffset.Evaluate(fov), 0.0f);
      }
      else
        this._showTooltip = false;
    }

    /// <summary>
    /// Hides every widget, so each Set… method only has to enable what it uses. The previous site's
    /// range indicator is hidden only when its range component is of ActorRange type.
    /// </summary>
    public void ClearSelectionInfo()
    {
      if ((UnityEngine.Object) this._site != (UnityEngine.Object) null)
      {
        GeoRangeComponent rangeComponent = this._site.GetComponent<GeoRangeComponent>();
        if ((UnityEngine.Object) rangeComponent != (UnityEngine.Object) null && rangeComponent.Type == GeoRangeComponentDef.RangeType.ActorRange)
          rangeComponent.RangeIndicatorVisible = false;
      }
      this.SelectionInfoParentObject.SetActive(false);
      this.BaseInformation.SetActive(false);
      this.AlienBaseDescription.gameObject.SetActive(false);
      this.SiteTittleText.gameObject.SetActive(false);
      this.SiteFactionText.gameObject.SetActive(false);
      this.DiplomaticRowParentObject.SetActive(false);
      this.LeaderNameText.gameObject.SetActive(false);
      this.LeaderMottoText.gameObject.SetActive(false);
      this.SitePopulationText.gameObject.SetActive(false);
      this.RecruitAvailableText.gameObject.SetActive(false);
      this.SiteAttackedByText.gameObject.SetActive(false);
      this.SiteAttackingForceText.gameObject.SetActive(false);
      this.SiteDefendingForceText.gameObject.SetActive(false);
      this.SiteSoldierQuantityText.gameObject.SetActive(false);
      this.AlienBaseOperationRangeText.gameObject.SetActive(false);
      this.MissionContainer.SetActive(false);
      this.ActiveMissionText.gameObject.SetActive(false);
      this.ActiveMissionSummary.gameObject.SetActive(false);
      this.HavenScreenResearchNeededText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys every child of the row, which clears any editor-placed pips before Awake builds its
    /// own.
    /// </summary>
    private void ClearRow(GameObject row)
    {
      foreach (Transform child in row.transform)
        UnityEngine.Object.Destroy((UnityEngine.Object) child.gameObject);
    }

    /// <summary>
    /// Sites not yet inspected by the viewer faction get only the unexplored title, with no mission
    /// info. Inspected sites first get mission info, then type-specific content. While haven
    /// details are locked, a haven shows only the research-needed text. Site types not matched here
    /// end with just the mission block, and the parent object stays hidden.
    /// </summary>
    private void SetGeoSiteInfo(GeoSite site)
    {
      this._site = site;
      if (site.GetInspected(this._context.ViewerFaction))
      {
        this.SetActiveMissionInfo(site);
        if (site.Type == GeoSiteType.AlienBase)
        {
          this.SetAlienBase();
        }
        else
        {
          if (site.Type == GeoSiteType.Haven)
          {
            if (this._context.View.HavenDetailsFunctionalityUnlocked)
            {
              this.SetHaven(this._context.View.HavenRecruitFunctionalityUnlocked);
              return;
            }
            this.SelectionInfoParentObject.SetActive(true);
            this.BaseInformation.SetActive(true);
            this.HavenScreenResearchNeededText.gameObject.SetActive(true);
            return;
          }
          if (site.Type == GeoSiteType.PhoenixBase)
          {
            this.SetPhoenixBase();
            return;
          }
          if (site.Type == GeoSiteType.Scavenging)
          {
            this.SetScavengingSite();
            return;
          }
          if (site.Type == GeoSiteType.Exploration)
          {
            this.SetExplorationSite();
            return;
          }
        }
      }
      else
        this.SetUnexploredSite();
    }

    /// <summary>
    /// The summary line is shown only when the event has a Summary with a non-empty localization
    /// key. Otherwise only the mission title is shown.
    /// </summary>
    private void SetActiveMissionInfo(GeoSite site)
    {
      if (!site.HasActiveEncounter)
      {
        this.MissionContainer.SetActive(false);
      }
      else
      {
        this.MissionContainer.SetActive(true);
        this.ActiveMissionText.gameObject.SetActive(true);
        GeoscapeEventDef eventByID = site.GeoLevel.EventSystem.GetEventByID(site.EncounterID, false);
        LocalizationsTools.GetLocalizeComponent(this.ActiveMissionText.gameObject).SetTerm(eventByID.GeoscapeEventData.Title.LocalizationKey);
        bool hasSummary = eventByID.GeoscapeEventData.Summary != null && !string.IsNullOrEmpty(eventByID.GeoscapeEventData.Summary.LocalizationKey);
        this.ActiveMissionSummary.gameObject.SetActive(hasSummary);
        if (!hasSummary)
          return;
        LocalizationsTools.GetLocalizeComponent(this.ActiveMissionSummary.gameObject).SetTerm(eventByID.GeoscapeEventData.Summary.LocalizationKey);
      }
    }

    /// <summary>
    /// Content depends on the site state. An abandoned base shows its abandoned name and
    /// description, and a destroyed base shows only its destroyed name. Any other state shows the
    /// normal name plus the operational-range line, and switches on the base's range indicator,
    /// which ClearSelectionInfo hides again on the next clear.
    /// </summary>
    private void SetAlienBase()
    {
      this.SelectionInfoParentObject.SetActive(true);
      this.BaseInformation.SetActive(true);
      GeoAlienBase alienBase = this._site.GetComponent<GeoAlienBase>();
      GeoAlienBaseTypeDef alienBaseTypeDef = alienBase.AlienBaseTypeDef;
      this.SiteTittleText.gameObject.SetActive(true);
      switch (this._site.State)
      {
        default:
          this.SiteTittleText.text = alienBaseTypeDef.Name.Localize();
          // The range text is bound to the operational-range key, with a callback that calls
          // DefaultLocalize on the base's range object.
          LocalizationsTools.GetLocalizeComponent(this.AlienBaseOperationRangeText.gameObject, (UnityAction) (() => ((ILocalizationParamHandler) alienBase.Range.Range).DefaultLocalize())).Term = this.OperationalRangeTextKey.LocalizationKey;
          this.AlienBaseOperationRangeText.gameObject.SetActive(true);
          alienBase.Range.RangeIndicatorVisible = true;
          break;
        case GeoSiteState.Abandoned:
          this.SiteTittleText.text = alienBaseTypeDef.AbandonedName.Localize();
          this.AlienBaseDescription.gameObject.SetActive(true);
          this.AlienBaseDescription.text = alienBaseTypeDef.AbandonedDescription.Localize();
          break;
        case GeoSiteState.Destroyed:
          this.SiteTittleText.text = alienBaseTypeDef.DestroyedName.Localize();
          break;
      }
    }

    /// <summary>
    /// Same layout as SetExplorationSite; only the title key differs.
    /// </summary>
    private void SetScavengingSite()
    {
      this.SelectionInfoParentObject.SetActive(true);
      this.BaseInformation.SetActive(true);
      this.SiteTittleText.gameObject.SetActive(true);
      LocalizationsTools.GetLocalizeComponent(this.SiteTittleText.gameObject, (UnityAction) (() => this._site.DefaultLocalize())).Term = this.ScavengingSiteTextKey.LocalizationKey;
    }

    private void SetExplorationSite()
    {
      this.SelectionInfoParentObject.SetActive(true);
      this.BaseInformation.SetActive(true);
      this.SiteTittleText.gameObject.SetActive(true);
      LocalizationsTools.GetLocalizeComponent(this.SiteTittleText.gameObject, (UnityAction) (() => this._site.DefaultLocalize())).Term = this.ExplorationSiteTextKey.LocalizationKey;
    }

    /// <summary>
    /// The title is the site's localized name in upper case. The soldier-count line is bound to
    /// SoldierAmountTextKey through the site's DefaultLocalize callback.
    /// </summary>
    private void SetPhoenixBase()
    {
      this.SelectionInfoParentObject.SetActive(true);
      this.BaseInformation.SetActive(true);
      this.SiteTittleText.gameObject.SetActive(true);
      this.SiteTittleText.text = this._site.SiteName.Localize().ToUpper();
      LocalizationsTools.GetLocalizeComponent(this.SiteSoldierQuantityText.gameObject, (UnityAction) (() => this._site.DefaultLocalize())).Term = this.SoldierAmountTextKey.LocalizationKey;
      this.SiteSoldierQuantityText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Both the faction text and the leader faction icon take the owner faction's colour. The
    /// destroyed-haven branch calls this too, even though the diplomacy row stays hidden there.
    /// </summary>
    private void SetSiteFactionColor()
    {
      this.SiteFactionText.color = this._site.Owner.Def.FactionColor;
      this.SiteDiplomacyLeaderFactionIcon.color = this._site.Owner.Def.FactionColor;
    }

    /// <summary>
    /// A destroyed haven shows only the destroyed title and its owner faction. A standing haven
    /// shows the name, faction, leader, motto, diplomacy pips, population, range and, when
    /// applicable, the defence and recruit lines.
    /// </summary>
    private void SetHaven(bool showRecruits)
    {
      this.SelectionInfoParentObject.SetActive(true);
      this.BaseInformation.SetActive(true);
      GeoHaven haven = this._site.GetComponent<GeoHaven>();
      if (this._site.State == GeoSiteState.Destroyed)
      {
        this.SiteTittleText.gameObject.SetActive(true);
        LocalizationsTools.GetLocalizeComponent(this.SiteTittleText.gameObject, (UnityAction) (() => this._site.DefaultLocalize())).Term = this.DestroyedSiteTextKey.LocalizationKey;
        this.SiteFactionText.gameObject.SetActive(true);
        this.SiteFactionText.text = this._site.Owner.Def.Name.Localize().ToUpper();
        this.SetSiteFactionColor();
      }
      else
      {
        this.SiteFactionText.gameObject.SetActive(true);
        this.DiplomaticRowParentObject.SetActive(true);
        this.LeaderNameText.gameObject.SetActive(true);
        this.SitePopulationText.gameObject.SetActive(true);
        this.SiteTittleText.gameObject.SetActive(true);
        // The alien-base range text widget is reused here to show the haven's range.
        this.AlienBaseOperationRangeText.gameObject.SetActive(true);
        LocalizationsTools.GetLocalizeComponent(this.SiteTittleText.gameObject, (UnityAction) (() => this._site.DefaultLocalize())).Term = this.HavenNameTextKey.LocalizationKey;
        this.SiteFactionText.text = this._site.Owner.Def.Name.Localize().ToUpper();
        this.SetSiteFactionColor();
        LocalizationsTools.GetLocalizeComponent(this.LeaderNameText.gameObject, (UnityAction) (() => haven.DefaultLocalize())).Term = this.LeaderNameTextKey.LocalizationKey;
        // An empty localized motto hides the motto line; otherwise the motto is shown wrapped in
        // double quotes.
        if (string.IsNullOrEmpty(this._site.Motto.Localize()))
        {
          this.LeaderMottoText.gameObject.SetActive(false);
        }
        else
        {
          this.LeaderMottoText.gameObject.SetActive(true);
          this.LeaderMottoText.text = "\"" + this._site.Motto.Localize() + "\"";
        }
        // Both rows are reset first, because FillDiplomacyRow only lights pips and never dims
        // them, so pips lit for a previous haven would otherwise stay lit.
        this.ResetDiplomacyRowPipColors(this.LeaderDiplomacyNegativeRow);
        this.ResetDiplomacyRowPipColors(this.LeaderDiplomacyPositiveRow);
        this.FillDiplomacy(haven.Leader.Diplomacy);
        LocalizationsTools.GetLocalizeComponent(this.SitePopulationText.gameObject, (UnityAction) (() => haven.DefaultLocalize())).Term = this.SitePopulationTextKey.LocalizationKey;
        // The attacker and defender lines appear only while the active mission is a haven defence.
        // Their text comes from that mission's DefaultLocalize callback.
        if (this._site.ActiveMission is GeoHavenDefenseMission)
        {
          GeoHavenDefenseMission mission = (GeoHavenDefenseMission) this._site.ActiveMission;
          this.SiteAttackedByText.gameObject.SetActive(true);
          LocalizationsTools.GetLocalizeComponent(this.SiteAttackedByText.gameObject, (UnityAction) (() => mission.DefaultLocalize())).Term = this.AttackedByTextKey.LocalizationKey;
          this.SiteAttackingForceText.gameObject.SetActive(true);
          LocalizationsTools.GetLocalizeComponent(this.SiteAttackingForceText.gameObject, (UnityAction) (() => mission.DefaultLocalize())).Term = this.AttackerForcePointTextKey.LocalizationKey;
          this.SiteDefendingForceText.gameObject.SetActive(true);
          LocalizationsTools.GetLocalizeComponent(this.SiteDefendingForceText.gameObject, (UnityAction) (() => mission.DefaultLocalize())).Term = this.DefendersForcePointTextKey.LocalizationKey;
        }
        // The recruit line needs both an available recruit and unlocked recruiting. The
        // non-short-circuit & evaluates both sides either way.
        if (haven.AvailableRecruit != null & showRecruits)
          this.RecruitAvailableText.gameObject.SetActive(true);
        haven.Range.RangeIndicatorVisible = true;
        LocalizationsTools.GetLocalizeComponent(this.AlienBaseOperationRangeText.gameObject, (UnityAction) (() => ((ILocalizationParamHandler) haven.Range.Range).DefaultLocalize())).Term = this.OperationalRangeTextKey.LocalizationKey;
      }
    }

    /// <summary>
    /// The mission lines are hidden here as well; this path never calls SetActiveMissionInfo, so an
    /// uninspected site shows only the unexplored title.
    /// </summary>
    private void SetUnexploredSite()
    {
      this.ActiveMissionSummary.gameObject.SetActive(false);
      this.ActiveMissionText.gameObject.SetActive(false);
      this.SelectionInfoParentObject.SetActive(true);
      this.BaseInformation.SetActive(true);
      this.SiteTittleText.gameObject.SetActive(true);
      LocalizationsTools.GetLocalizeComponent(this.SiteTittleText.gameObject, (UnityAction) (() => this._site.DefaultLocalize())).Term = this.UnexploredSiteTextKey.LocalizationKey;
    }

    /// <summary>
    /// The diplomacy value is converted to pips as (|value| + 10) / 10 with integer division, and
    /// the row of the other sign gets zero pips. For example, 25 gives 35/10 = 3 positive pips, -5
    /// gives 15/10 = 1 negative pip, and 0 lights none. Values of 95 or more produce 10 or more
    /// pips, which FillDiplomacyRow caps at ten.
    /// </summary>
    private void FillDiplomacy(PartyDiplomacy diplomacy)
    {
      int diplomacyValue = diplomacy.GetDiplomacy(this._context.ViewerFaction);
      if (diplomacyValue < 0)
      {
        this.FillDiplomacyRow(0, this.LeaderDiplomacyPositiveRow, false);
        this.FillDiplomacyRow((-1 * diplomacyValue + 10) / 10, this.LeaderDiplomacyNegativeRow, true);
      }
      else if (diplomacyValue > 0)
      {
        this.FillDiplomacyRow((diplomacyValue + 10) / 10, this.LeaderDiplomacyPositiveRow, false);
        this.FillDiplomacyRow(0, this.LeaderDiplomacyNegativeRow, true);
      }
      else
      {
        this.FillDiplomacyRow(0, this.LeaderDiplomacyPositiveRow, false);
        this.FillDiplomacyRow(0, this.LeaderDiplomacyNegativeRow, true);
      }
    }

    /// <summary>
    /// Each new pip starts with WarningActive set, the same state that ResetDiplomacyRowPipColors
    /// restores.
    /// </summary>
    private void FillDiplomacyPips(int pipsCount, GameObject diplomacyRow)
    {
      for (int index = 0; index < pipsCount; ++index)
        UnityEngine.Object.Instantiate<GameObject>(this.DiplomacyDiplayPipPrefab, diplomacyRow.transform).GetComponent<UIColorController>().WarningActive = true;
    }

    private void ResetDiplomacyRowPipColors(GameObject diplomacyRow)
    {
      foreach (Transform row in diplomacyRow.transform)
      {
        UIColorController pipColor = row.GetComponent<UIColorController>();
        pipColor.WarningActive = true;
        pipColor.UseSecondaryColor = false;
        pipColor.UpdateColor();
      }
    }

    /// <summary>
    /// Lights the first min(diplomacyState, 10) children of the row, in order, so the row needs at
    /// least that many pips (Awake supplies ten). The negative row uses the controller's secondary
    /// colour.
    /// </summary>
    private void FillDiplomacyRow(int diplomacyState, GameObject diplomacyRow, bool useNegativeColor)
    {
      int litPips = Math.Min(diplomacyState, 10);
      for (int index = 0; index < litPips; ++index)
      {
        UIColorController pipColor = diplomacyRow.transform.GetChild(index).gameObject.GetComponent<UIColorController>();
        pipColor.WarningActive = false;
        pipColor.UseSecondaryColor = useNegativeColor;
        pipColor.UpdateColor();
      }
    }

    /// <summary>
    /// While the tooltip is showing, the timer rises and is clamped at AppearTime, so it can
    /// exactly equal that cap, and only then does alpha rise. For example, AppearTime 0.5 with
    /// AppearSpeed 1 gives half a second of delay, and FadeSpeed 4 then takes about a quarter
    /// second to reach full alpha. While hidden, the timer resets and alpha falls until it is at or
    /// below zero.
    /// </summary>
    private void Update()
    {
      if (this._showTooltip)
      {
        this._currentAppear = Mathf.Clamp(this._currentAppear + Time.deltaTime * this.AppearSpeed, 0.0f, this.AppearTime);
        if (this._currentAppear != this.AppearTime)
          return;
        this.PanelAlpha.alpha += Time.deltaTime * this.FadeSpeed;
      }
      else
      {
        this._currentAppear = 0.0f;
        if (this.PanelAlpha.alpha <= 0.0)
          return;
        this.PanelAlpha.alpha -= Time.deltaTime * this.FadeSpeed;
      }
    }

    /// <summary>
    /// Runs in the editor when serialized values change; the checks are done by ValidateObject.
    /// </summary>
    public void OnValidate() => this.ValidateObject();
  }
}
