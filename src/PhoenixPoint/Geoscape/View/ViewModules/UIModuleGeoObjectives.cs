/*
 * Lists faction objectives in two containers, split by whether the viewer's own faction gave them,
 * and reports clicks together with a per-element click count. RefreshObjectives applies the
 * optional filter from SetObjectiveFilter, updates the diplomacy counter, fills both containers
 * through InitObjective, and shows or hides the header, containers and separator. The unfiltered
 * list is kept in _rawObjectives only while a refresh runs, so that InitObjective can number each
 * element by its position in that list. OnElementClicked counts repeated clicks on one element and
 * raises OnObjectiveClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.UI;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Objectives;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
  public class UIModuleGeoObjectives : UIModuleBehavior
  {
    /// <summary>
    /// -1 means no click has been counted yet; the first click on an element raises it to 0.
    /// </summary>
    private int _objectiveClickIndex = -1;
    [LinkableUIAsset]
    public GeoObjectiveElementController PrimaryObjectivesElementPrefab;
    [LinkableUIAsset]
    public GeoObjectiveElementController SecondaryObjectivesElementPrefab;
    [LinkableUIAsset]
    public GameObject ObjectivesHeader;
    [LinkableUIAsset]
    public GameObject DiplomacyMissionsIconContainer;
    [LinkableUIAsset]
    public GameObject ObjectivesContainer;
    [LinkableUIAsset]
    public GameObject PrimaryObjectivesContainer;
    [LinkableUIAsset]
    public GameObject SecondaryObjectivesContainer;
    [LinkableUIAsset]
    public Text DiplomacyMissionsCountText;
    [LinkableUIAsset]
    public GameObject Separator;
    private Func<GeoFactionObjective, bool> _objectivesFilter;
    private GeoObjectiveElementController _lastObjectiveClicked;
    private IEnumerable<GeoFactionObjective> _rawObjectives;

    public event UIModuleGeoObjectives.ObjectiveElementClickedHandler OnObjectiveClicked;

    public void SetObjectiveFilter(Func<GeoFactionObjective, bool> filter) => _objectivesFilter = filter;

    public void RefreshObjectives(IEnumerable<GeoFactionObjective> objectives, GeoFactionDef viewerFactionDef)
    {
      // The list is stored before filtering so element indices refer to the full list. With raw
      // objectives [A, B, C] and B filtered out, C still gets index 2.
      _rawObjectives = objectives;
      if (_objectivesFilter != null)
        objectives = objectives.Where(_objectivesFilter);
      RefreshDiplomacyMissionsCounter(objectives.OfType<DiplomaticGeoFactionObjective>().Count());
      _lastObjectiveClicked = null;
      _objectiveClickIndex = -1;
      // These Where queries are lazy, so each Count below runs them again over objectives. An
      // objective given by the viewer's faction goes to the primary list, and any other goes to
      // the secondary list.
      IEnumerable<GeoFactionObjective> source1 = objectives.Where(o => o.GivenByFaction == viewerFactionDef);
      IEnumerable<GeoFactionObjective> source2 = objectives.Where(o => o.GivenByFaction != viewerFactionDef);
      Base.UI.UIUtil.EnsureActiveComponentsInContainer<GeoObjectiveElementController, GeoFactionObjective>(PrimaryObjectivesContainer.transform, PrimaryObjectivesElementPrefab, source1, new Action<GeoObjectiveElementController, GeoFactionObjective>(InitObjective));
      Base.UI.UIUtil.EnsureActiveComponentsInContainer<GeoObjectiveElementController, GeoFactionObjective>(SecondaryObjectivesContainer.transform, SecondaryObjectivesElementPrefab, source2, new Action<GeoObjectiveElementController, GeoFactionObjective>(InitObjective));
      ShowObjectives(objectives.Count() > 0);
      PrimaryObjectivesContainer.SetActive(source1.Count() > 0);
      SecondaryObjectivesContainer.SetActive(source2.Count() > 0);
      // The separator shows only when both lists have at least one entry.
      Separator.SetActive(source1.Count() > 0 && source2.Count() > 0);
      // Clearing it here means _rawObjectives is non-null only while this refresh is running.
      _rawObjectives = null;
    }

    private void RefreshDiplomacyMissionsCounter(int diplomacyMissionsCount)
    {
      // A count of zero hides the counter instead of showing 0.
      if (diplomacyMissionsCount == 0)
      {
        DiplomacyMissionsCountText.gameObject.SetActive(false);
      }
      else
      {
        if (diplomacyMissionsCount <= 0)
          return;
        DiplomacyMissionsCountText.text = diplomacyMissionsCount.ToString();
        DiplomacyMissionsCountText.gameObject.SetActive(true);
      }
    }

    private void InitObjective(
      GeoObjectiveElementController element,
      GeoFactionObjective objective)
    {
      Color factionColor = objective.GivenByFaction.GeoFactionViewDef.FactionColor;
      element.SetObjective(objective.GetIcon(), factionColor, objective.GetTitle(), _rawObjectives.IndexOf<GeoFactionObjective>(objective));
      element.OnElementClicked = OnElementClicked;
    }

    private void ShowObjectives(bool isShown)
    {
      ObjectivesHeader.SetActive(isShown);
      ObjectivesContainer.SetActive(isShown);
    }

    private void OnElementClicked(GeoObjectiveElementController element)
    {
      // Clicking the same element repeatedly passes 0, 1, 2 and so on. Clicking a different
      // element starts again at 0, and RefreshObjectives also resets the sequence.
      if (_lastObjectiveClicked != element)
      {
        _lastObjectiveClicked = element;
        _objectiveClickIndex = -1;
      }
      ++this._objectiveClickIndex;
      UIModuleGeoObjectives.ObjectiveElementClickedHandler objectiveClicked = this.OnObjectiveClicked;
      if (objectiveClicked == null)
        return;
      objectiveClicked(element, this._objectiveClickIndex);
    }

    public delegate void ObjectiveElementClickedHandler(
      GeoObjectiveElementController element,
      int clickIndex);
  }
}
