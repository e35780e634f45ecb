/*
 * One line of the free-camera targeting info: either a plain label/value pair or a damage-type
 * entry. A damage-type entry shows its amount as that many icon pips in StatusEntryValueGroup when
 * the group has enough children. Otherwise it shows a single icon and appends the number to the
 * label.
 */
using System;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class FreeCamTargetingInfoEntry : MonoBehaviour
    {
        public Text TextEntryLabel;
        public Text TextEntryValue;
        public Image StatusEntryIcon;
        public GameObject StatusEntryValueGroup;

        /// <summary>
        /// Hides the status icon and pips and shows the label and value exactly as given.
        /// </summary>
        public void SetTextEntry(string label, string value)
        {
            StatusEntryIcon.gameObject.SetActive(false);
            StatusEntryValueGroup.gameObject.SetActive(false);
            
            TextEntryLabel.gameObject.SetActive(true);
            TextEntryValue.gameObject.SetActive(true);
            
            TextEntryLabel.text = label;
            TextEntryValue.text = value;
        }

        public void SetStatusEntry(UICommonDef commonIcons,DamageTypeBaseEffectDef damageTypeDef, float value)
        {
            TextEntryLabel.gameObject.SetActive(true);
            TextEntryValue.gameObject.SetActive(true);
            StatusEntryIcon.gameObject.SetActive(false);
            StatusEntryValueGroup.gameObject.SetActive(false);
            
            // A null def leaves the label text null.
            TextEntryLabel.text = damageTypeDef?.Visuals.DisplayName1.Localize();
            
            Sprite icon = damageTypeDef?.Visuals.SmallIcon;
            // Pips are used only if the group has a child for each one. With 5 children, a value
            // of 5 uses pips, while 6 falls back to the icon plus a number.
            if (value > StatusEntryValueGroup.transform.childCount)
            {
                StatusEntryValueGroup.gameObject.SetActive(false);
                if (icon != null)
                {
                    StatusEntryIcon.gameObject.SetActive(true);
                    StatusEntryIcon.sprite = icon;
                }

                // The number is formatted with the current culture here.
                TextEntryLabel.text = $"{TextEntryLabel.text} {value}";
                TextEntryValue.text = String.Empty;
                return;
            }

            StatusEntryValueGroup.gameObject.SetActive(true);
            TextEntryValue.gameObject.SetActive(false);
            foreach (Transform child in StatusEntryValueGroup.transform)
            {
                child.gameObject.SetActive(false);
            }
            // A fractional value lights the next whole number of pips, for example 2.5 lights 3. A
            // value of 2.5 reaches this loop only with at least 3 children, since the check above
            // sends it to the fallback when there are only 2.
            for (byte i = 0; i < value; i = (byte)(i + 1))
            {
                Component pip = StatusEntryValueGroup.transform.GetChild(i);
                pip.gameObject.SetActive(true);
                pip.GetComponent<Image>().sprite = icon;
            }
        }
    }
}
