/*
 * A single selectable option row. It keeps its localized description and its index in the list,
 * reports pointer enter and exit through events, and inverts its selection when its button is
 * clicked. Selection is read from and written to the check toggle when one is linked. Otherwise it
 * goes through the button's tabbing control.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Home.View.ViewControllers
{
    /// <summary>
    /// Represent the element of OptionListViewController panel.
    /// </summary>
    public class GameOptionViewController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [LinkableUIAsset]
        public Text OptionText;
        [LinkableUIAsset]
        public PhoenixGeneralButton SelectButton;
        [LinkableUIAsset]
        public Toggle CheckedToggle;

        public LocalizedTextBind Description { get; set; }
        /// <summary>
        /// When no CheckedToggle is linked, setting true makes this button the tabbing control's
        /// selected button, and setting false has no effect.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if(CheckedToggle != null)
                {
                    return CheckedToggle.isOn;
                }

                return SelectButton.IsSelected;
            }
            set
            {
                if (CheckedToggle != null)
                {
                    if(CheckedToggle.isOn != value)
                    {
                        CheckedToggle.isOn = value;
                    }

                    return;
                }

                if (value)
                {
                    SelectButton.TabbingControl.SelectedButton = SelectButton;
                }
            }
        }
        public int OptionIndex { get; set; }

        public event Action<GameOptionViewController> PointerEnter;
        public event Action<GameOptionViewController> PointerExit;

        public void Start()
        {
            SelectButton.BaseButton.onClick.AddListener(OnClicked);
        }

        private void OnClicked()
        {
            // Goes through the IsSelected getter and setter, so the same toggle-or-button rules
            // apply to a click.
            IsSelected = !IsSelected;
        }

        public void Set(LocalizedTextBind text, LocalizedTextBind description, bool isChecked = false)
        {
            Description = description;
            // The label is set by localization term key and not by plain text. This needs an I2
            // Localize component on the OptionText object.
            OptionText.GetComponent<I2.Loc.Localize>().SetTerm(text.LocalizationKey);
            IsSelected = isChecked;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            PointerEnter?.Invoke(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            PointerExit?.Invoke(this);
        }

        /// <summary>
        /// Removes all clicked delegates from <see cref="CheckedToggle"/> and <see cref="SelectButton"/>.
        /// </summary>
        public void RemoveAllClickListeners()
        {
            // The toggle is optional, so it is checked for null before its listeners are cleared.
            // All of its value-changed listeners are removed, including any added outside this
            // class.
            if (CheckedToggle != null)
            {
                CheckedToggle.onValueChanged.RemoveAllListeners();
            }

            SelectButton.RemoveAllClickedDelegates();
        }
    }
}
