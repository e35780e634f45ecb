/*
 * Fills the description panel of the tactical contextual menu, showing the ability text and its
 * action point cost, and hiding each part when it has nothing to show.
 */
using Base;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.View.ViewControllers;
using System;
using Base.UI;
using Base.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class TacticalContextualMenuDescriptionController : MonoBehaviour
    {
        [LinkableUIAsset]
        public GameObject DescriptionTextContainer;
        [LinkableUIAsset]
        public Text DescriptionText;
        
        [LinkableUIAsset]
        public GameObject ActionPointsContainer;
        [LinkableUIAsset]
        public UIActionPoints ActionPointsDisplay;

        public void SetDescription(String abilityDescription, float actionPointCost, bool isEnabled)
        {
            // An empty description hides the text container and leaves the previous text in place.
            if (abilityDescription.IsNullOrEmpty())
            {
                DescriptionTextContainer.SetActive(false);
            }
            else
            {
                DescriptionTextContainer.SetActive(true);
                DescriptionText.text = abilityDescription;
                // A disabled ability switches the text to its warning colour, and UpdateColor
                // applies the change.
                DescriptionText.GetComponent<UIColorController>().WarningActive = !isEnabled;
                DescriptionText.GetComponent<UIColorController>().UpdateColor();
            }

            // A zero cost hides the action points display; any other value is shown.
            if (actionPointCost.IsZero())
            {
                ActionPointsContainer.gameObject.SetActive(false);
            }
            else
            {
                ActionPointsContainer.gameObject.SetActive(true);
                ActionPointsDisplay.SetActionPoints(actionPointCost);
            }
        }
    }
}
