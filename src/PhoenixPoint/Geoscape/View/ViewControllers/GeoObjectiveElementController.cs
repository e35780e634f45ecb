/*
 * A clickable row in an objective list. SetObjective fills in the icon, text and index and clears
 * the checkbox, and MarkObjectiveCompleted ticks it. A pointer click passes the row itself to
 * whatever callback was assigned to OnElementClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
    public class GeoObjectiveElementController : MonoBehaviour, IPointerClickHandler
    {
        public Toggle CheckBox;
        public Image Icon;
        public Text ObjectiveText;

        private Color _color;
        public int ObjectiveIndex;

        public Action<GeoObjectiveElementController> OnElementClicked;

        public void SetObjective(Sprite icon, Color iconColor, string objectiveText, int objectiveIndex)
        {
            ObjectiveIndex = objectiveIndex;
            if (icon == null)
            {
                Icon.gameObject.SetActive(false);
            }
            else
            {
                Icon.gameObject.SetActive(true);
                Icon.sprite = icon;
                Icon.color = _color = iconColor;
            }
            ObjectiveText.text = objectiveText;
            CheckBox.isOn = false;
        }

        public void Start()
        {
            // Reapplies the color stored by SetObjective. If no icon was given, _color keeps its
            // default with every component zero, but the icon is hidden then.
            Icon.color = _color;
        }

        public void MarkObjectiveCompleted()
        {
            CheckBox.isOn = true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // With no subscriber assigned, a click does nothing.
            OnElementClicked?.Invoke(this);
        }
    }
}
