/*
 * Fills a dropdown with the game's difficulty levels and lets the player change the current
 * difficulty in geoscape. Awake builds the sorted list and the option names. Init must be called
 * afterwards to bind to the current level's GeoLevelController, select its difficulty and show or
 * hide the parent. Choosing an option writes the matching def back to that controller.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers;

public class DifficultiesDropdownController : MonoBehaviour
{
    [LinkableUIAsset]
    public Dropdown ControlledObject;

    private List<GameDifficultyLevelDef> _difficulties;

    private GeoLevelController _controller;

    protected void Awake()
    {
        ControlledObject.ClearOptions();
        _difficulties = SharedData.GetSharedDataFromGame().DifficultyLevels.ToList();
        // Sorts ascending by Order. For example, Order 1 against Order 3 gives -2, so 1 comes
        // first. Dropdown indices therefore match positions in _difficulties.
        _difficulties.Sort((GameDifficultyLevelDef x, GameDifficultyLevelDef y) => x.Order - y.Order);
        List<string> optionNames = new List<string>();
        foreach (GameDifficultyLevelDef item in _difficulties)
        {
            optionNames.Add(item.Name.Localize());
        }
        ControlledObject.AddOptions(optionNames);
        // Removing before adding keeps a repeated Awake from registering the handler twice.
        ControlledObject.onValueChanged.RemoveListener(OnOptionChosen);
        ControlledObject.onValueChanged.AddListener(OnOptionChosen);
    }

    public void Init()
    {
        _controller = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
        bool inGeoscape = _controller != null;
        if (inGeoscape)
        {
            // A difficulty not found in the list leaves the dropdown's current value as it is.
            int difficultyIndex = _difficulties.IndexOf(_controller.CurrentDifficultyLevel);
            if (difficultyIndex >= 0)
            {
                ControlledObject.value = difficultyIndex;
            }
        }
        // Outside geoscape the whole parent object is hidden.
        gameObject.transform.parent.gameObject.SetActive(inGeoscape);
    }

    private void OnOptionChosen(int index)
    {
        // The dropdown index maps straight into _difficulties, because the options were added in
        // the same sorted order.
        _controller.CurrentDifficultyLevel = _difficulties[index];
    }
}
