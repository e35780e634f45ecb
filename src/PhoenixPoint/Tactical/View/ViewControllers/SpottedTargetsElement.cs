/*
 * Drives one target marker in the tactical view that can show one of five mutually exclusive
 * button states: flanked spotted enemy, enemy without line of sight, closed crate, opened crate
 * and healing target. Each Set*Element call hides every other state and the return-fire image,
 * then shows its own button and, for the actor states, fills that button's class icons from the
 * target. SetSelectedButton and ResetSelection then switch the "Selected_Icon" child of the shown
 * button on or off. ShowReturnFireIcon has to come after the Set*Element call, because every one
 * of those calls hides the ReturnFire image.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class SpottedTargetsElement : MonoBehaviour
    {
        private void Awake()
        {
        }

        /// <summary>
        /// Shows the flanked-enemy button and sets its selection marker straight from isSelected,
        /// so no separate SetSelectedButton call is needed. Every other state and the return-fire
        /// image are hidden first. The button is made active before SetActorClassIcon runs, because
        /// GetComponentInChildren skips components on inactive objects by default.
        /// </summary>
        public void SetSpottedEnemyElement(TacticalActorBase target, bool isSelected)
        {
            UiSpottedEnemyFlankedButton.gameObject.SetActive(value: false);
            UiSpottedEnemyNoLosButton.gameObject.SetActive(value: false);
            UiClosedCrateTargetButton.gameObject.SetActive(value: false);
            UiHealingTargetButton.gameObject.SetActive(value: false);
            UiOpenedCrateTargetButton.gameObject.SetActive(value: false);
            ReturnFire.gameObject.SetActive(value: false);
            // The flanked button was also switched off with the others above; it ends up active
            // either way.
            UiSpottedEnemyFlankedButton.gameObject.SetActive(value: true);
            GameObject flankedButton = UiSpottedEnemyFlankedButton.gameObject;
            flankedButton.transform.Find("Selected_Icon").gameObject.SetActive(isSelected);
            SetActorClassIcon(flankedButton, target);
        }

        /// <summary>
        /// Unlike the flanked state, this leaves the button's Selected_Icon as it was, so selection
        /// is set later through SetSelectedButton or cleared through ResetSelection.
        /// </summary>
        public void SetLosEnemyElement(TacticalActorBase target)
        {
            UiSpottedEnemyFlankedButton.gameObject.SetActive(value: false);
            UiClosedCrateTargetButton.gameObject.SetActive(value: false);
            UiHealingTargetButton.gameObject.SetActive(value: false);
            UiOpenedCrateTargetButton.gameObject.SetActive(value: false);
            ReturnFire.gameObject.SetActive(value: false);
            UiSpottedEnemyNoLosButton.gameObject.SetActive(value: true);
            SetActorClassIcon(UiSpottedEnemyNoLosButton.gameObject, target);
        }

        /// <summary>
        /// Crate states take no actor, so no class icons are filled.
        /// </summary>
        public void SetClosedCrateElement()
        {
            UiSpottedEnemyFlankedButton.gameObject.SetActive(value: false);
            UiSpottedEnemyNoLosButton.gameObject.SetActive(value: false);
            UiHealingTargetButton.gameObject.SetActive(value: false);
            UiOpenedCrateTargetButton.gameObject.SetActive(value: false);
            ReturnFire.gameObject.SetActive(value: false);
            UiClosedCrateTargetButton.gameObject.SetActive(value: true);
        }

        public void SetOpenedCrateElement()
        {
            UiSpottedEnemyFlankedButton.gameObject.SetActive(value: false);
            UiSpottedEnemyNoLosButton.gameObject.SetActive(value: false);
            UiHealingTargetButton.gameObject.SetActive(value: false);
            UiClosedCrateTargetButton.gameObject.SetActive(value: false);
            ReturnFire.gameObject.SetActive(value: false);
            UiOpenedCrateTargetButton.gameObject.SetActive(value: true);
        }

        /// <summary>
        /// Activates the healing button before filling its class icons, for the same
        /// inactive-object reason as the enemy states.
        /// </summary>
        public void SetHealingTargetElement(TacticalActorBase target)
        {
            UiSpottedEnemyFlankedButton.gameObject.SetActive(value: false);
            UiClosedCrateTargetButton.gameObject.SetActive(value: false);
            UiSpottedEnemyNoLosButton.gameObject.SetActive(value: false);
            UiOpenedCrateTargetButton.gameObject.SetActive(value: false);
            ReturnFire.gameObject.SetActive(value: false);
            UiHealingTargetButton.gameObject.SetActive(value: true);
            SetActorClassIcon(UiHealingTargetButton.gameObject, target);
        }

        /// <summary>
        /// Picks the first active button, checking in the order flanked, no-LOS, closed crate,
        /// opened crate, healing, and turns on its Selected_Icon child. When none of the five is
        /// active it throws, so a Set*Element call must come first. For example, after
        /// SetLosEnemyElement only the no-LOS button is active, so its icon is the one shown.
        /// </summary>
        public void SetSelectedButton()
        {
            GameObject selectedButton;
            if (UiSpottedEnemyFlankedButton.gameObject.activeSelf)
            {
                selectedButton = UiSpottedEnemyFlankedButton.gameObject;
            }
            else if (UiSpottedEnemyNoLosButton.gameObject.activeSelf)
            {
                selectedButton = UiSpottedEnemyNoLosButton.gameObject;
            }
            else if (UiClosedCrateTargetButton.gameObject.activeSelf)
            {
                selectedButton = UiClosedCrateTargetButton.gameObject;
            }
            else if (UiOpenedCrateTargetButton.gameObject.activeSelf)
            {
                selectedButton = UiOpenedCrateTargetButton.gameObject;
            }
            else
            {
                if (!UiHealingTargetButton.gameObject.activeSelf)
                {
                    throw new Exception("Trying to select invalid enemy.");
                }
                selectedButton = UiHealingTargetButton.gameObject;
            }
            selectedButton.transform.Find("Selected_Icon").gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the selection marker on all five buttons, whether they are shown or not, so the
        /// element is left with nothing selected.
        /// </summary>
        public void ResetSelection()
        {
            ResetSelectionIcon(UiSpottedEnemyFlankedButton.gameObject);
            ResetSelectionIcon(UiSpottedEnemyNoLosButton.gameObject);
            ResetSelectionIcon(UiClosedCrateTargetButton.gameObject);
            ResetSelectionIcon(UiOpenedCrateTargetButton.gameObject);
            ResetSelectionIcon(UiHealingTargetButton.gameObject);
        }

        public void ShowReturnFireIcon()
        {
            ReturnFire.gameObject.SetActive(true);
        }

        /// <summary>
        /// A missing "Selected_Icon" child is skipped here, where SetSelectedButton would fail on
        /// one.
        /// </summary>
        private void ResetSelectionIcon(GameObject button)
        {
            Transform selectedIcon = button.gameObject.transform.Find("Selected_Icon");
            if (selectedIcon != null)
            {
                selectedIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fills the first ActorClassIconElement found in the button's hierarchy with the target's
        /// class view definitions.
        /// </summary>
        private void SetActorClassIcon(GameObject obj, TacticalActorBase target)
        {
            obj.GetComponentInChildren<ActorClassIconElement>().SetClassIcons(target.ClassViewElementDefs);
        }

        /// <summary>
        /// The five buttons below and the ReturnFire image are the states the Set*Element methods
        /// switch between.
        /// </summary>
        [LinkableUIAsset]
        public Button UiSpottedEnemyFlankedButton;

        [LinkableUIAsset]
        public Button UiSpottedEnemyNoLosButton;

        [LinkableUIAsset]
        public Button UiClosedCrateTargetButton;

        [LinkableUIAsset]
        public Button UiOpenedCrateTargetButton;

        [LinkableUIAsset]
        public Button UiHealingTargetButton;

        /// <summary>
        /// Overlay that is shown only by ShowReturnFireIcon and is hidden again by every
        /// Set*Element call.
        /// </summary>
        [LinkableUIAsset]
        public Image ReturnFire;
    }
}
