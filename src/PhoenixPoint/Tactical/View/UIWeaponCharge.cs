/*
 * Marks a pip full by switching its color controller to the secondary color; both components are
 * looked up on every access.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View
{
    public class UIWeaponCharge : MonoBehaviour
    {
        public UIColorController ColorController => GetComponent<UIColorController>();

        public Image Image => GetComponent<Image>();

        public void SetFull(bool full)
        {
            ColorController.UseSecondaryColor = full;
            ColorController.UpdateColor();
        }
    }
}
